namespace CyleMex.OscilloScope.DataBase
{
    using System;
    using System.IO;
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
            using (Stream stream = new FileStream(this.Path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                return new BinaryFormatter { Binder = new RenameBinder() }.Deserialize(stream) as DbModel;
            }
        }

        public void Save(DbModel db)
        {
            using (Stream stream = new FileStream(this.Path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, db);
            }
        }

        public class RenameBinder : SerializationBinder
        {
            private readonly string appAssembly;

            public RenameBinder()
            {
                this.appAssembly = Assembly.GetExecutingAssembly().FullName;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName.Contains("CyleMex.OscilloScope"))
                {
                    if (typeName.Contains("[["))
                    {
                        return Type.GetType(typeName.Replace("CyleMex.OscilloScope,", "OscilloScope,"));
                    }
                    else
                    {
                        return Type.GetType(string.Format("{0}, {1}", typeName, this.appAssembly));
                    }
                }

                return Type.GetType(typeName);
            }
        }
    }
}
