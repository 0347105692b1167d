/*
 * Stores a whole DbModel in one file with BinaryFormatter and reads it back. Save writes the
 * object graph as it is. Load passes every type name recorded in the file through RenameBinder,
 * which resolves the name against this application's assembly and throws SerializationException
 * for any type outside that assembly or a short list of framework types. Path must be set before
 * either call.
 */
namespace CyleMex.OscilloScope.DataBase
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    public class BinaryDbAdapter : IDbAdapter
    {
        public const string Remark = "Continius Sample File";

        public const string Suffix = "msmcsf";

        public string Path { get; set; }

        public string Description
        {
            get
            {
                return Remark;
            }
        }

        public string Extension
        {
            get
            {
                return Suffix;
            }
        }

        public string ConnectString { get; set; }

        public string LanguagePostfix { get; set; }

        public DbModel Load()
        {
            // FileShare.None opens the file exclusively, so opening fails while another handle is
            // open on it, and the file stays locked until deserialization ends.
            using (Stream stream = new FileStream(this.Path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The `as` cast gives null when the file's root object is not a DbModel, instead
                // of throwing.
                return new BinaryFormatter { Binder = new RenameBinder() }.Deserialize(stream) as DbModel;
            }
        }

        public void Save(DbModel db)
        {
            // FileMode.Create truncates an existing file, so a Serialize that throws leaves it
            // partly written.
            using (Stream stream = new FileStream(this.Path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                new BinaryFormatter().Serialize(stream, db);
            }
        }

        /// <summary>
        /// Used only on Load: it maps each recorded type name to a type in the running assembly or
        /// the framework, and rejects the rest.
        /// </summary>
        public class RenameBinder : SerializationBinder
        {
            private readonly string appAssembly;

            public RenameBinder()
            {
                // Full name of the assembly holding this binder, used below to qualify bare type
                // names.
                this.appAssembly = Assembly.GetExecutingAssembly().FullName;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Generic type names list their arguments inside "[[...]]" with assembly-qualified
                // names. The Replace rewrites each embedded "CyleMex.OscilloScope," assembly
                // reference to "OscilloScope," before Type.GetType resolves the whole string.
                if (typeName.Contains("CyleMex.OscilloScope"))
                {
                    if (typeName.Contains("[["))
                    {
                        return Allow(Type.GetType(typeName.Replace("CyleMex.OscilloScope,", "OscilloScope,")), typeName);
                    }
                    else
                    {
                        // For a non-generic type the recorded assembly name is ignored and the
                        // type is looked up in the running assembly; for example,
                        // "CyleMex.OscilloScope.DataBase.DataInfo" is joined with ", " and
                        // appAssembly.
                        return Allow(Type.GetType(string.Format("{0}, {1}", typeName, this.appAssembly)), typeName);
                    }
                }

                return Allow(Type.GetType(typeName), typeName);
            }

            /// <summary>
            /// The framework types a <see cref="DbModel"/> holds; with this assembly's own types, the only ones a file may name.
            /// </summary>
            private static readonly Type[] FrameworkTypes =
            {
                typeof(int), typeof(DateTime), typeof(Version), typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(Tuple<,>),
                EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition(),
            };

            /// <summary>
            /// Type.GetType returns null for a name it cannot resolve, and that case is rejected
            /// here just like a disallowed type; the message quotes the name as the file recorded
            /// it.
            /// </summary>
            private static Type Allow(Type type, string typeName)
            {
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException(string.Format("The type {0} is not part of a sample file.", typeName));
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, so int[] passes because int is listed.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // Generic types are judged by their definition and then by each argument,
                // recursively. Tuple<int, DateTime> passes because Tuple<,>, int and DateTime are
                // all listed, while List<string> fails on string.
                var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
                return (definition.Assembly == typeof(DbModel).Assembly || FrameworkTypes.Contains(definition)) && type.GetGenericArguments().All(IsAllowed);
            }
        }
    }
}
