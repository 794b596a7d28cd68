using System.Collections.Specialized;
using System.IO;
using ProtoBuf.Meta;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// The one type model for settings, save states, camera data and .3dn profiles. Unity types
    /// go through the surrogates of this folder and SaveState.cs.
    /// </summary>
    public static class ProtobufHelper
    {
        public static readonly RuntimeTypeModel Serializer = CreateModel();

        static RuntimeTypeModel CreateModel()
        {
            var model = TypeModel.Create();
            model.Add(typeof(Texture2D), false).SetSurrogate(typeof(Texture2DSur));
            model.Add(typeof(Vector3), false).SetSurrogate(typeof(Vector3Sur));
            model.Add(typeof(Color), false).SetSurrogate(typeof(ColorSur));
            model.Add(typeof(BitVector32), false).SetSurrogate(typeof(BitVector32Sur));
            model.UseImplicitZeroDefaults = false;
            return model;
        }

        /// <summary>
        /// Copies the serialized members of from into the existing instance to (a write and a
        /// merging read), so holders of to keep their reference.
        /// </summary>
        public static void DeepCopy<T>(T from, T to)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, from);
                ms.Position = 0;
                Serializer.Deserialize(ms, to, typeof(T));
            }
        }
    }
}
