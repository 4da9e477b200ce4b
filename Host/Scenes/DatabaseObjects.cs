using SimpleSQL;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The menu scene's data objects: DatabaseManager with its four SimpleSQLManagers on the shipped
    /// databases (Resources/Databases), GameSettings, and the DataLoader that UILoadingMenu waits for.
    /// </summary>
    public static class DatabaseObjects
    {
        public static DataLoader Build()
        {
            GameObject databases = SceneObjects.Create("DatabaseManager", null);
            DatabaseManager manager = databases.AddComponent<DatabaseManager>();
            manager.m_staticDatabase = Database(databases.transform, "StaticDB", true);
            manager.m_dynamicDatabase = Database(databases.transform, "DynamicDB", false);
            manager.m_lifetimeDatabase = Database(databases.transform, "LifetimeDB", false);
            manager.m_multiplayerDatabase = Database(databases.transform, "MultiplayerDB", false);

            GameSettings settings = SceneObjects.Create("GameSettings", null).AddComponent<GameSettings>();
            DataLoader loader = SceneObjects.Create("DataLoader", null).AddComponent<DataLoader>();
            loader.gameSettings = settings;
            return loader;
        }

        /// <summary>The static data is read-only, so its working copy is made anew from the shipped SQL at each start.</summary>
        private static SimpleSQLManager Database(Transform parent, string name, bool overwriteIfExists)
        {
            SimpleSQLManager database = SceneObjects.Create(name, parent).AddComponent<SimpleSQLManager>();
            database.databaseFile = Resources.Load<TextAsset>("Databases/" + name);
            database.overwriteIfExists = overwriteIfExists;
            return database;
        }
    }
}
