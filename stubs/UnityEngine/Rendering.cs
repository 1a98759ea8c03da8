// Stand-in for the Unity engine (not Unity's code): HDRP volumes and the Exposure override.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value { get; set; }
        public bool overrideState { get; set; }

        public VolumeParameter(T value) { this.value = value; }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public T Add<T>() where T : VolumeComponent, new()
        {
            // A second component of the same type is added here, where Unity throws.
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile { get; set; }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum ExposureMode { Fixed, Automatic }

    public sealed class Exposure : VolumeComponent
    {
        public VolumeParameter<ExposureMode> mode { get; } = new VolumeParameter<ExposureMode>(ExposureMode.Fixed);
        public VolumeParameter<float> compensation { get; } = new VolumeParameter<float>(0f);
        public VolumeParameter<float> limitMin { get; } = new VolumeParameter<float>(-1f);
        public VolumeParameter<float> limitMax { get; } = new VolumeParameter<float>(14f);
        public VolumeParameter<float> adaptationSpeedDarkToLight { get; } = new VolumeParameter<float>(3f);
        public VolumeParameter<float> adaptationSpeedLightToDark { get; } = new VolumeParameter<float>(1f);
    }
}
