/*
 * Adapter contract with path, extension, connection string and language postfix settings, plus
 * loading and saving a DbModel.
 */
using System;

namespace CyleMex.OscilloScope.DataBase
{
    public interface IDbAdapter
    {
        String Path { get; set; }
        String Description { get; }
        String Extension { get; }
        String ConnectString { get; set; }
        String LanguagePostfix { get; set; }

        DbModel Load();
        void Save(DbModel db);
    }
}
