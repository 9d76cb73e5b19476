using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace OS.UI.Dropdown
{
  [System.Serializable]
  public class DETMPDropdown : TMP_Dropdown
  {
    [Header("Scroll Settings")]
    [SerializeField]
    private int maxVisibleItems = 10;
    [SerializeField]
    private float itemHeight = 32f;  // Adjust based on your actual item height

    DEDropdownController dropdownController;
    protected override void OnEnable()
    {
      base.OnEnable();
      // May be null when no DEDropdownController is attached; the caret calls below check for
      // that.
      dropdownController = gameObject.GetComponent<DEDropdownController>();
    }

    protected override GameObject CreateDropdownList(GameObject template)
    {
      if (template)
      {
        // Find the dropdown list rect
        RectTransform rt = template.GetComponent<RectTransform>();

        // Disable content size fitter if it exists
        if (template.TryGetComponent(out ContentSizeFitter csf))
        {
          // Left enabled, the fitter would override the fixed height set below.
          csf.enabled = false;
        }

        // Calculate scroll height
        int itemCount = options.Count;
        // With the defaults, 4 options give 4 × 32 = 128, and 25 options cap at 10 × 32 = 320. No
        // options give a height of 0.
        float scrollHeight = Mathf.Min(itemCount, maxVisibleItems) * itemHeight;

        // Set size
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, scrollHeight);

        // Find scroll rect and configure
        if (template.TryGetComponent(out ScrollRect scrollRect))
        {  // Enable vertical scrolling if we have more items than can fit
          scrollRect.vertical = itemCount > maxVisibleItems;
        }
      }

      // flip list caret from down to up
      if (dropdownController) dropdownController.SetCaretImage(true);
      // The template is resized first so the list created from it gets the new height.
      return base.CreateDropdownList(template);
    }

    protected override void DestroyDropdownList(GameObject dropdownList)
    {
      // flip list caret from up to down
      if (dropdownController) dropdownController.SetCaretImage(false);
      base.DestroyDropdownList(dropdownList);
    }
  }
}
