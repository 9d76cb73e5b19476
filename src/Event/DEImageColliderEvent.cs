/*
 * Describes a 2D overlap between a top and a bottom image, each identified by file path, tag and
 * Collider2D, together with a phase and a normalized overlap amount. It has no Sender, so whoever
 * publishes it constructs it directly with one of the two constructors.
 */
using UnityEngine;

namespace Event
{
    public class DEImageColliderEvent : DEEvent
    {
        public string BottomImageFilePath;
        public string BottomImageTag;
        public Collider2D BottomColliderRef;
        public DEImageColliderEventType ImageColliderEventType;
        public float NormalizedOverlap;
        public string TopImageFilePath;
        public string TopImageTag;
        public Collider2D TopColliderRef;
        /// <summary>
        /// Two events are equal when all six identity fields match; the phase and NormalizedOverlap
        /// are ignored, so a Start and a Stay event for the same pair of images compare equal.
        /// Collider references compare with the UnityEngine.Object == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            DEImageColliderEvent other = (DEImageColliderEvent)obj;
            return BottomImageFilePath == other.BottomImageFilePath &&
                   BottomImageTag == other.BottomImageTag &&
                   BottomColliderRef == other.BottomColliderRef &&
                   TopImageFilePath == other.TopImageFilePath &&
                   TopImageTag == other.TopImageTag &&
                   TopColliderRef == other.TopColliderRef;
        }

        /// <summary>
        /// Hashes only the two file paths, with null counting as 0, which keeps it consistent with
        /// Equals; because the sum is symmetric, swapping top and bottom paths gives the same hash
        /// even though those events are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (BottomImageFilePath?.GetHashCode() ?? 0) + (TopImageFilePath?.GetHashCode() ?? 0);
        }

        public DEImageColliderEvent(DEImageColliderEventType imageColliderEventType)
        {
            ImageColliderEventType = imageColliderEventType;
        }

        public DEImageColliderEvent(DEImageColliderEventType imageColliderEventType,
            string topImageFilePath, string topImageTag, Collider2D topColliderRef, string bottomImageFilePath, string bottomImageTag, float normalizedOverlap, Collider2D bottomColliderRef)
        {
            ImageColliderEventType = imageColliderEventType;
            TopImageFilePath = topImageFilePath;
            TopImageTag = topImageTag;
            TopColliderRef = topColliderRef;
            BottomColliderRef = bottomColliderRef;
            BottomImageFilePath = bottomImageFilePath;
            BottomImageTag = bottomImageTag;
            NormalizedOverlap = normalizedOverlap;
        }
    }
}
