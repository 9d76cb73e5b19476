/*
 * Describes a text label tied to a color-lens filter, with its size and offset, and treats two
 * labels as equal when their identifiers match exactly under ordinal, case-sensitive comparison.
 */
using System;
using UnityEngine;

namespace Models {
    public class DEColorLensMaskedLabel : IEquatable<DEColorLensMaskedLabel> {
        public string identifier;
        public string text;
        public string localizedText;
        public string format;
        public string filter;
        public float w;
        public float h;
        public float offsetX;
        public float offsetY;

        public bool Equals(DEColorLensMaskedLabel other) {
            if (ReferenceEquals(null, other)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return string.Equals(identifier, other.identifier, StringComparison.Ordinal);
        }

        public override bool Equals(object obj) {
            return Equals(obj as DEColorLensMaskedLabel);
        }

        public override int GetHashCode() {
            // Hashes only identifier so it agrees with Equals; a null identifier hashes to 0.
            return identifier?.GetHashCode() ?? 0;
        }
    }
}
