/*
 * Serializable bundle of lightmap direction, color and shadow-mask textures plus reflection
 * cubemaps; a default instance holds null lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Program.NextRooms.Scene
{
    [Serializable]
    public struct LightMapTextures
    {
        public List<Texture2D> lightMapDir;
        public List<Texture2D> lightMapColor;
        public List<Texture2D> shadowMasks;
        public List<Cubemap> reflectionCubemaps;
    }
}
