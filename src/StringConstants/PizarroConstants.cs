/*
 * Holds the localisation keys for the assistant's dialogue lines, as const strings. Apart from the
 * end tag, each value repeats its field name, so a key can be found by searching for either one.
 * The numbered keys form fixed series, such as six talk-to-me lines and three system tips per
 * user.
 */
namespace StringConstants
{
    public static class PizarroConstants
    {
        /// <summary> Typewriter event marker that ends Pizarro's dialogue (DEPizarroDialogueEvent.EndDialogue). </summary>
        public const string PizarroEndDialogueTag = "<?EndDialogue>";

        /// <summary>
        /// Unlike the end tag above, these are plain keys with no markup.
        /// </summary>
        public const string DialogReplyGenericDialogLocKey = "DialogReplyGenericDialogLocKey";
        public const string SystemTipLocKey = "SystemTipLocKey";
        public const string TalkToMeLocKey = "TalkToMeLocKey";
        public const string GenericHintPushback = "GenericHintPushback";
        /// <summary>
        /// Six keys numbered 1 to 6. Nothing in this class builds key names from a number, so a
        /// seventh line needs its own constant.
        /// </summary>
        public const string ExhaustedTalkToMe1 = "ExhaustedTalkToMe1";
        public const string ExhaustedTalkToMe2 = "ExhaustedTalkToMe2";
        public const string ExhaustedTalkToMe3 = "ExhaustedTalkToMe3";
        public const string ExhaustedTalkToMe4 = "ExhaustedTalkToMe4";
        public const string ExhaustedTalkToMe5 = "ExhaustedTalkToMe5";
        public const string ExhaustedTalkToMe6 = "ExhaustedTalkToMe6";
        /// <summary>
        /// Three numbered keys for Halibut's tips, matching the three for Maximus below.
        /// </summary>
        public const string ExhaustedHalSystemTip1 = "ExhaustedHalSystemTip1";
        public const string ExhaustedHalSystemTip2 = "ExhaustedHalSystemTip2";
        public const string ExhaustedHalSystemTip3 = "ExhaustedHalSystemTip3";
        public const string ExhaustedMaxSystemTip1 = "ExhaustedMaxSystemTip1";
        public const string ExhaustedMaxSystemTip2 = "ExhaustedMaxSystemTip2";
        public const string ExhaustedMaxSystemTip3 = "ExhaustedMaxSystemTip3";
        /// <summary>
        /// Guppy's keys use underscores, and the value has to match that exact spelling.
        /// </summary>
        public const string Guppy_ExhaustedDialogue_1 = "Guppy_ExhaustedDialogue_1";
        public const string Guppy_ExhaustedDialogue_2 = "Guppy_ExhaustedDialogue_2";
        public const string Guppy_ExhaustedDialogue_3 = "Guppy_ExhaustedDialogue_3";
        public const string Guppy_NoTip_Dialogue = "Guppy_NoTip_Dialogue";
        /// <summary>
        /// A question, two follow-ups and two replies for the same step, each its own key.
        /// </summary>
        public const string R2AboutStep2Question = "R2AboutStep2Question";
        public const string R2AboutStep2QuestionFollowup1 = "R2AboutStep2QuestionFollowup1";
        public const string R2AboutStep2QuestionFollowup2 = "R2AboutStep2QuestionFollowup2";
        public const string R2AboutStep2QuestionReply1 = "R2AboutStep2QuestionReply1";
        public const string R2AboutStep2QuestionReply2 = "R2AboutStep2QuestionReply2";
        public const string ColorlensInstalledMessage = "ColorlensInstalledMessage";
        public const string ColorlensAddOnInstalledMessage = "ColorlensAddOnInstalledMessage";
        public const string CopperBoxOnInstalledMessage = "CopperBoxOnInstalledMessage";
        /// <summary>
        /// Two numbered pieces, then the ship wheel, as three separate keys.
        /// </summary>
        public const string GUP_Placing_FirstPiece = "GUP_Placing_FirstPiece";
        public const string GUP_Placing_SecondPiece = "GUP_Placing_SecondPiece";
        public const string GUP_Placing_ShipWheel = "GUP_Placing_ShipWheel";
        public const string MaxCorkboardEndSequence = "MaxCorkboardEndSequence";
        public const string MaxMissingColorsBrokenCircuits = "MaxMissingColorsBrokenCircuits";
    }
}
