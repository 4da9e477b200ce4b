/*
 * Saves a PlayerPlacement to its FileName plus '.dat' with BinaryFormatter and reads one back by
 * name. Reading returns false when the data cannot be deserialized. It goes through
 * PlayerPlacementBinder, which rejects any serialized type name other than PlayerPlacement.
 */
using SmartLocalization;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class PlayerPlacementParser
{
    //3d approach save formation
    public static void SerializePlayerPlacement(PlayerPlacement playerPlacement)
    {
        // FileMode.Create replaces any existing file, and only SerializationException is caught,
        // so file errors reach the caller.
        using (FileStream fs = new FileStream(playerPlacement.FileName + ".dat", FileMode.Create))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                formatter.Serialize(fs, playerPlacement);
            }
            catch (SerializationException e)
            {
                Debug.Log("Failed to serialize. Reason: " + e.Message);
            }
        }
    }

    //3D approach read formation
    public static bool Deserialize(string formationName, out PlayerPlacement playerPlacement)
    {
        // FileMode.Open throws if the file does not exist, and that exception is not caught here.
        using (FileStream fs = new FileStream(formationName + ".dat", FileMode.Open))
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new PlayerPlacementBinder();
                playerPlacement = (PlayerPlacement)formatter.Deserialize(fs);
            }
            catch (SerializationException e)
            {
                Debug.Log("Failed to deserialize. Reason: " + e.Message);

                // On failure the out value is the default struct, whose fields are null.
                playerPlacement = new PlayerPlacement();

                return false;
            }
        }

        return true;
    }

    // Only allows the placement type to be read back from a file
    private sealed class PlayerPlacementBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Compares only the full type name and ignores the assembly name; any other name
            // throws, which Deserialize catches and reports as false.
            if (typeName == typeof(PlayerPlacement).FullName)
                return typeof(PlayerPlacement);

            throw new SerializationException("Unexpected type in placement data: " + typeName);
        }
    }
}
