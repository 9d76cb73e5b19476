/*
 * Contract for objects the color lens can reveal: required filters, a discovery callback and the
 * GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Program.Colorlens
{
    public interface IColorLensDiscoverable {
        public void OnDiscoveredByLens();
        public List<ColorLensFilter> GetRequiredFilters();
        public GameObject GetGameObject();
    }
}
