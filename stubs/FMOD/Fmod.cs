// Stand-in for FMOD's core types (FMOD namespace): result codes, GUIDs and 3D attributes.
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        /// <summary>
        /// Only OK exists here, whereas FMOD's RESULT also lists many error codes.
        /// </summary>
        OK
    }

    public struct GUID
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(System.Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = System.BitConverter.ToInt32(b, 0);
            Data2 = System.BitConverter.ToInt32(b, 4);
            Data3 = System.BitConverter.ToInt32(b, 8);
            Data4 = System.BitConverter.ToInt32(b, 12);
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        /// <summary>Stand-in helper: a stable GUID derived from an event path.</summary>
        internal static GUID FromPath(string path) =>
            new GUID(new System.Guid(MD5.HashData(Encoding.UTF8.GetBytes(path ?? ""))));

        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override bool Equals(object obj) =>
            obj is GUID o && Data1 == o.Data1 && Data2 == o.Data2 && Data3 == o.Data3 && Data4 == o.Data4;
        public override int GetHashCode() => System.HashCode.Combine(Data1, Data2, Data3, Data4);

        public override string ToString()
        {
            byte[] b = new byte[16];
            System.BitConverter.GetBytes(Data1).CopyTo(b, 0);
            System.BitConverter.GetBytes(Data2).CopyTo(b, 4);
            System.BitConverter.GetBytes(Data3).CopyTo(b, 8);
            System.BitConverter.GetBytes(Data4).CopyTo(b, 12);
            return "{" + new System.Guid(b) + "}";
        }
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }
}
