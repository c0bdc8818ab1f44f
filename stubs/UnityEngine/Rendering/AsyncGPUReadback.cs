// Stand-in for the Unity engine (UnityEngine.Rendering): reading a texture back from the GPU. The
// stand-in's GPU answers at once with the render texture's pixels (black unless a host set them).
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        /// <summary>
        /// Copies the pixels of a RenderTexture into output as Color32 and calls back. Any other
        /// texture or element type, or an output too small for the pixels, answers with hasError.
        /// </summary>
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex,
            Action<AsyncGPUReadbackRequest> callback) where T : struct
        {
            var request = new AsyncGPUReadbackRequest(true);
            if (src is RenderTexture renderTexture && output is NativeArray<Color32> colors && colors.IsCreated
                && colors.Length >= renderTexture.pixels.Length)
            {
                Color32[] pixels = renderTexture.pixels;
                for (int i = 0; i < pixels.Length; i++)
                {
                    colors[i] = pixels[i];
                }
                request = new AsyncGPUReadbackRequest(false);
            }
            callback?.Invoke(request);
            return request;
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        internal AsyncGPUReadbackRequest(bool hasError)
        {
            this.hasError = hasError;
        }

        public bool hasError { get; }
    }
}
