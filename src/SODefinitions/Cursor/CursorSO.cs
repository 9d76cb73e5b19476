/*
 * Editor-created asset holding one cursor's settings: the cursor value, its size, description,
 * sprite and an optional animation name, each exposed read-only.
 */
using Desktop;
using UnityEngine;
using UnityEngine.Serialization;

namespace SODefinitions.Cursor
{
    [CreateAssetMenu(fileName = "CursorSO", menuName = "Cursors/CursorSO", order = 1)]
    public class CursorSO : ScriptableObject
    {
        /// <summary>
        /// Values serialized under the earlier field name virtualMouseImage still load into cursor,
        /// so existing assets keep their setting.
        /// </summary>
        [FormerlySerializedAs("virtualMouseImage")]
        [SerializeField] private DECursor cursor;
        [SerializeField] private DECursorSize cursorSize;
        [TextArea]
        [SerializeField] private string cursorDescription;
        [SerializeField] private Sprite cursorSprite;
        [SerializeField] private bool animateCursor;
        [SerializeField] private string animateCursorName;

        #region Properties
            public DECursor Cursor => cursor;
            public DECursorSize CursorSize => cursorSize;
            public string CursorDescription => cursorDescription;
            public Sprite CursorSprite => cursorSprite;
            public bool AnimateCursor => animateCursor;
            public string AnimateCursorName => animateCursorName;
        #endregion
    }
}
