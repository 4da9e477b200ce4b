/*
 * Stores the padded net and fall arrays and their encoded sizes.
 */
using UnityEngine;

namespace Velverix.Utilities
{
	public class EncryptionData : ScriptableObject
	{
        public byte[] net;
        public byte[] netSize;
        public byte[] fall;
        public byte[] fallSize;
    }
}
