// Stand-in for the Unity engine: URP's volume and its depth-of-field override, holding the values the game sets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public VolumeParameter(T value)
        {
            this.value = value;
        }

        public T value { get; set; }
        public bool overrideState { get; set; }
    }

    public class VolumeComponent
    {
        public bool active { get; set; } = true;
    }

    public sealed class VolumeProfile
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Adding a second component of the same type just appends it in this stub, and TryGet then
        /// finds the first. Unity's VolumeProfile.Add throws InvalidOperationException when that
        /// type is already in the profile.
        /// </summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum DepthOfFieldMode
    {
        Off,
        Gaussian,
        Bokeh,
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> mode = new VolumeParameter<DepthOfFieldMode>(DepthOfFieldMode.Off);
        public VolumeParameter<float> gaussianStart = new VolumeParameter<float>(10f);
        public VolumeParameter<float> gaussianEnd = new VolumeParameter<float>(30f);
        public VolumeParameter<float> gaussianMaxRadius = new VolumeParameter<float>(1f);
        public VolumeParameter<bool> highQualitySampling = new VolumeParameter<bool>(false);
        public VolumeParameter<float> focusDistance = new VolumeParameter<float>(10f);
        public VolumeParameter<float> aperture = new VolumeParameter<float>(5.6f);
        public VolumeParameter<float> focalLength = new VolumeParameter<float>(50f);
        public VolumeParameter<int> bladeCount = new VolumeParameter<int>(5);
        public VolumeParameter<float> bladeCurvature = new VolumeParameter<float>(1f);
        public VolumeParameter<float> bladeRotation = new VolumeParameter<float>(0f);
    }
}
