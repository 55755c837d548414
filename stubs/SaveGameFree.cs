// Stand-in for the BayatGames Save Game Free plug-in, the part the game uses: SaveGame.Exists,
// Save and Load keep each identifier as a JSON file (Newtonsoft.Json) under
// Application.persistentDataPath, and Types.Vector2Save.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace BayatGames.SaveGameFree
{
    public static class SaveGame
    {
        static readonly JsonSerializerSettings settings;

        static SaveGame()
        {
            // Vectors are written as "x,y(,z)" text, which also lets them be dictionary keys.
            TypeDescriptor.AddAttributes(typeof(Vector2), new TypeConverterAttribute(typeof(Serializers.VectorConverter)));
            TypeDescriptor.AddAttributes(typeof(Vector3), new TypeConverterAttribute(typeof(Serializers.VectorConverter)));
            // Replace: lists and arrays that constructors pre-fill are read back, not appended to.
            settings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ContractResolver = new DefaultContractResolver()
            };
        }

        public static bool Exists(string identifier)
        {
            return File.Exists(PathOf(identifier));
        }

        public static void Save<T>(string identifier, T obj)
        {
            File.WriteAllText(PathOf(identifier), JsonConvert.SerializeObject(obj, settings));
        }

        /// <summary>The saved value, or default(T) when there is none.</summary>
        public static T Load<T>(string identifier)
        {
            if (!Exists(identifier))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(identifier)), settings);
        }

        static string PathOf(string identifier)
        {
            return Path.Combine(Application.persistentDataPath, identifier);
        }
    }
}

namespace BayatGames.SaveGameFree.Serializers
{
    /// <summary>Vector2/Vector3 to and from "x,y" / "x,y,z" (invariant, round-trip floats).</summary>
    public class VectorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = ((string)value).Split(',');
            float x = float.Parse(parts[0], CultureInfo.InvariantCulture);
            float y = float.Parse(parts[1], CultureInfo.InvariantCulture);
            if (parts.Length == 2)
            {
                return new Vector2(x, y);
            }
            return new Vector3(x, y, float.Parse(parts[2], CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value is Vector2 v2)
            {
                return string.Join(",", Text(v2.x), Text(v2.y));
            }
            Vector3 v3 = (Vector3)value;
            return string.Join(",", Text(v3.x), Text(v3.y), Text(v3.z));
        }

        static string Text(float f)
        {
            return f.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}

namespace BayatGames.SaveGameFree.Types
{
    [Serializable]
    public struct Vector2Save
    {
        public float x;
        public float y;

        public Vector2Save(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector2Save v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator Vector2Save(Vector3 v)
        {
            return new Vector2Save(v.x, v.y);
        }
    }
}
