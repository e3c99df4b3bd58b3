// Stand-in for UnityEngine.JsonUtility, over Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            var writer = new StringWriter();
            _serializer.Serialize(writer, obj);
            return writer.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            object target = Create(typeof(T));
            try
            {
                using var reader = new JsonTextReader(new StringReader(json));
                _serializer.Populate(reader, target);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            return (T)target;
        }

        // Keeps the field initializers: the parameterless constructor when there is one, else the
        // shortest constructor with default arguments.
        private static object Create(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            ConstructorInfo ctor = type.GetConstructors(flags).OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor != null)
            {
                try
                {
                    object[] args = ctor.GetParameters()
                        .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                        .ToArray();
                    return ctor.Invoke(args);
                }
                catch (TargetInvocationException)
                {
                }
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>
        /// Fields are picked by visibility and attributes only, so a field whose type is a
        /// Dictionary or a class without [Serializable] is written and read here, whereas Unity's
        /// JsonUtility skips such fields.
        /// </summary>
        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                return chain.SelectMany(t => t.GetFields(flags).OrderBy(f => f.MetadataToken))
                    .Where(IsSerialized)
                    .Cast<MemberInfo>()
                    .ToList();
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Create(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                if (property.PropertyType == typeof(string))
                {
                    property.ValueProvider = new EmptyStringProvider(property.ValueProvider);
                }
                return property;
            }
        }

        // Unity writes a null string as "".
        private sealed class EmptyStringProvider : IValueProvider
        {
            private readonly IValueProvider _inner;

            public EmptyStringProvider(IValueProvider inner)
            {
                _inner = inner;
            }

            public object GetValue(object target) => _inner.GetValue(target) ?? "";

            public void SetValue(object target, object value) => _inner.SetValue(target, value);
        }
    }
}
