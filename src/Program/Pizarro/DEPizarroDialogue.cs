/*
 * Two serializable dialogue records: one for talk-to-me lines and one for system tips. Each pairs
 * a dialogue id with an animation that defaults to None, and tips also carry a priority. In both
 * classes, equality and hashing use only dialogueId. Entries with the same id but a different
 * animation or priority therefore count as equal and land on the same key in sets and
 * dictionaries.
 */
using System;
using UnityEngine;

namespace Program.Pizarro
{
    [Serializable]
    public class DEPizarroTalkToMeDialogue : IEquatable<DEPizarroTalkToMeDialogue>
    {
        public string dialogueId;
        public DEPizarroAnimation pizarroAnimation;

        public DEPizarroTalkToMeDialogue(string dialogueId, DEPizarroAnimation pizarroAnimation = DEPizarroAnimation.None)
        {
            this.dialogueId = dialogueId;
            this.pizarroAnimation = pizarroAnimation;
        }

        public bool Equals(DEPizarroTalkToMeDialogue other)
        {
            // Compares ids only, so pizarroAnimation has no effect on equality.
            return dialogueId == other.dialogueId;
        }

        public override bool Equals(object obj)
        {
            return obj is DEPizarroTalkToMeDialogue other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashing the id alone keeps the hash consistent with Equals.
            return HashCode.Combine(dialogueId);
        }
    }
    
    [Serializable]
    public class DEPizarroSystemTipDialogue : IEquatable<DEPizarroSystemTipDialogue>
    {
        public string dialogueId;
        /// <summary>
        /// Priority is carried as data but, like the animation, is ignored by Equals and
        /// GetHashCode below.
        /// </summary>
        public DEPizarroSystemTipPriority priority;
        public DEPizarroAnimation pizarroAnimation;

        public DEPizarroSystemTipDialogue(string dialogueId, DEPizarroSystemTipPriority priority, DEPizarroAnimation pizarroAnimation = DEPizarroAnimation.None)
        {
            this.dialogueId = dialogueId;
            this.priority = priority;
            this.pizarroAnimation = pizarroAnimation;
        }

        public bool Equals(DEPizarroSystemTipDialogue other)
        {
            return dialogueId == other.dialogueId;
        }

        public override bool Equals(object obj)
        {
            return obj is DEPizarroSystemTipDialogue other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(dialogueId);
        }
    }
}
