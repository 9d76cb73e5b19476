/*
 * Builds a speech bubble's reply buttons by instantiating the reply button prefab into a vertical
 * layout group and configuring each button with a title key and a click action. An option uses the
 * speech's custom title when its flag is set and otherwise a constant loc key, and the buttons
 * appear in the order they are created.
 */
using StringConstants;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Pizarro
{
    public class ReplySpeechBubbleController : MonoBehaviour
    {
        [SerializeField] private GameObject replyButtonPrefab;
        [SerializeField] private VerticalLayoutGroup replyButtonLayout;

        public void ConfigureDefaultReplyButton(DEPizarroSpeechInstance speech, UnityEngine.Events.UnityAction defaultAction, UnityEngine.Events.UnityAction secondReplyAction = null)
        {
            // Add default option
            var button = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
            // The first reply always exists; a second button is added only when the speech has a
            // custom second title, and it then uses secondReplyAction, which may be null.
            button.GetComponent<PizarroReplyButtonController>()
                .ConfigureReply(speech.customOption1Title ? speech.Option1SpeechBubbleButtonTitle : PizarroConstants.DialogReplyGenericDialogLocKey, defaultAction);

            if (speech.customOption2Title)
            {
                button = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
                button.GetComponent<PizarroReplyButtonController>()
                    .ConfigureReply(speech.Option2SpeechBubbleButtonTitle, secondReplyAction);
            }
        }

        public void ConfigureReplyButtonWithCustomFirstAction(DEPizarroSpeechInstance speech, UnityEngine.Events.UnityAction customFirstAction, UnityEngine.Events.UnityAction defaultAction)
        {
            // Custom Option 1
            var button = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
            // This method always creates two buttons: the custom action comes first and the
            // default action second.
            button.GetComponent<PizarroReplyButtonController>()
                .ConfigureReply(speech.customOption1Title ? speech.Option1SpeechBubbleButtonTitle : PizarroConstants.DialogReplyGenericDialogLocKey, customFirstAction);

            // Default Option 2
            button = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
            // The second title is taken from Option2SpeechBubbleButtonTitle without checking
            // customOption2Title.
            button.GetComponent<PizarroReplyButtonController>()
                .ConfigureReply(speech.Option2SpeechBubbleButtonTitle, defaultAction);
        }

        public void ConfigureHintReplies(
            DEPizarroSpeechInstance speech,
            UnityEngine.Events.UnityAction acceptOptionButtonPress,
            UnityEngine.Events.UnityAction rejectOptionButtonPress)
        {
            // Both buttons are created before being configured, so leftButton sits above
            // rightButton in the vertical layout; their fallback titles are the system-tip and
            // talk-to-me keys.
            var leftButton = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
            var rightButton = Instantiate(replyButtonPrefab, replyButtonLayout.transform);
    
            leftButton.GetComponent<PizarroReplyButtonController>().ConfigureReply(
                speech.customOption1Title ? speech.Option1SpeechBubbleButtonTitle : PizarroConstants.SystemTipLocKey, 
                acceptOptionButtonPress);
            rightButton.GetComponent<PizarroReplyButtonController>().ConfigureReply(
                speech.customOption2Title ? speech.Option2SpeechBubbleButtonTitle : PizarroConstants.TalkToMeLocKey,
                rejectOptionButtonPress);
        }
    }
}
