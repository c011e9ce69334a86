// Stand-in for FMOD (core API): RESULT, GUID, MODE, VECTOR/ATTRIBUTES_3D, StringWrapper, Sound and the silent core System.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_BADCOMMAND,
        ERR_CHANNEL_ALLOC,
        ERR_CHANNEL_STOLEN,
        ERR_DMA,
        ERR_DSP_CONNECTION,
        ERR_DSP_DONTPROCESS,
        ERR_DSP_FORMAT,
        ERR_DSP_INUSE,
        ERR_DSP_NOTFOUND,
        ERR_DSP_RESERVED,
        ERR_DSP_SILENCE,
        ERR_DSP_TYPE,
        ERR_FILE_BAD,
        ERR_FILE_COULDNOTSEEK,
        ERR_FILE_DISKEJECTED,
        ERR_FILE_EOF,
        ERR_FILE_ENDOFDATA,
        ERR_FILE_NOTFOUND,
        ERR_FORMAT,
        ERR_HEADER_MISMATCH,
        ERR_HTTP,
        ERR_HTTP_ACCESS,
        ERR_HTTP_PROXY_AUTH,
        ERR_HTTP_SERVER_ERROR,
        ERR_HTTP_TIMEOUT,
        ERR_INITIALIZATION,
        ERR_INITIALIZED,
        ERR_INTERNAL,
        ERR_INVALID_FLOAT,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_INVALID_POSITION,
        ERR_INVALID_SPEAKER,
        ERR_INVALID_SYNCPOINT,
        ERR_INVALID_THREAD,
        ERR_INVALID_VECTOR,
        ERR_MAXAUDIBLE,
        ERR_MEMORY,
        ERR_MEMORY_CANTPOINT,
        ERR_NEEDS3D,
        ERR_NEEDSHARDWARE,
        ERR_NET_CONNECT,
        ERR_NET_SOCKET_ERROR,
        ERR_NET_URL,
        ERR_NET_WOULD_BLOCK,
        ERR_NOTREADY,
        ERR_OUTPUT_ALLOCATED,
        ERR_OUTPUT_CREATEBUFFER,
        ERR_OUTPUT_DRIVERCALL,
        ERR_OUTPUT_FORMAT,
        ERR_OUTPUT_INIT,
        ERR_OUTPUT_NODRIVERS,
        ERR_PLUGIN,
        ERR_PLUGIN_MISSING,
        ERR_PLUGIN_RESOURCE,
        ERR_PLUGIN_VERSION,
        ERR_RECORD,
        ERR_REVERB_CHANNELGROUP,
        ERR_REVERB_INSTANCE,
        ERR_SUBSOUNDS,
        ERR_SUBSOUND_ALLOCATED,
        ERR_SUBSOUND_CANTMOVE,
        ERR_TAGNOTFOUND,
        ERR_TOOMANYCHANNELS,
        ERR_TRUNCATED,
        ERR_UNIMPLEMENTED,
        ERR_UNINITIALIZED,
        ERR_UNSUPPORTED,
        ERR_VERSION,
        ERR_EVENT_ALREADY_LOADED,
        ERR_EVENT_LIVEUPDATE_BUSY,
        ERR_EVENT_LIVEUPDATE_MISMATCH,
        ERR_EVENT_LIVEUPDATE_TIMEOUT,
        ERR_EVENT_NOTFOUND,
        ERR_STUDIO_UNINITIALIZED,
        ERR_STUDIO_NOT_LOADED,
        ERR_INVALID_STRING,
        ERR_ALREADY_LOCKED,
        ERR_NOT_LOCKED,
        ERR_RECORD_DISCONNECTED,
        ERR_TOOMANYSAMPLES
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0x00000000,
        LOOP_OFF = 0x00000001,
        LOOP_NORMAL = 0x00000002,
        LOOP_BIDI = 0x00000004,
        _2D = 0x00000008,
        _3D = 0x00000010,
        CREATESTREAM = 0x00000080,
        CREATESAMPLE = 0x00000100,
        CREATECOMPRESSEDSAMPLE = 0x00000200,
        OPENUSER = 0x00000400,
        OPENMEMORY = 0x00000800,
        OPENMEMORY_POINT = 0x10000000,
        OPENRAW = 0x00001000,
        OPENONLY = 0x00002000,
        ACCURATETIME = 0x00004000,
        MPEGSEARCH = 0x00008000,
        NONBLOCKING = 0x00010000,
        UNIQUE = 0x00020000,
        _3D_HEADRELATIVE = 0x00040000,
        _3D_WORLDRELATIVE = 0x00080000,
        _3D_INVERSEROLLOFF = 0x00100000,
        _3D_LINEARROLLOFF = 0x00200000,
        _3D_LINEARSQUAREROLLOFF = 0x00400000,
        _3D_INVERSETAPEREDROLLOFF = 0x00800000,
        _3D_CUSTOMROLLOFF = 0x04000000,
        _3D_IGNOREGEOMETRY = 0x40000000,
        IGNORETAGS = 0x02000000,
        LOWMEM = 0x08000000,
        VIRTUAL_PLAYFROMSTART = 0x80000000
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct GUID : IEquatable<GUID>
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            Data1 = BitConverter.ToInt32(bytes, 0);
            Data2 = BitConverter.ToInt32(bytes, 4);
            Data3 = BitConverter.ToInt32(bytes, 8);
            Data4 = BitConverter.ToInt32(bytes, 12);
        }

        public static GUID Parse(string s)
        {
            return new GUID(new Guid(s));
        }

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;

        public Guid ToGuid()
        {
            var bytes = new byte[16];
            BitConverter.GetBytes(Data1).CopyTo(bytes, 0);
            BitConverter.GetBytes(Data2).CopyTo(bytes, 4);
            BitConverter.GetBytes(Data3).CopyTo(bytes, 8);
            BitConverter.GetBytes(Data4).CopyTo(bytes, 12);
            return new Guid(bytes);
        }

        public bool Equals(GUID other) => Data1 == other.Data1 && Data2 == other.Data2 && Data3 == other.Data3 && Data4 == other.Data4;

        public override bool Equals(object obj) => obj is GUID other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Data1, Data2, Data3, Data4);

        public override string ToString() => "{" + ToGuid().ToString() + "}";
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct StringWrapper
    {
        private IntPtr nativeUtf8Ptr;

        public StringWrapper(IntPtr ptr)
        {
            nativeUtf8Ptr = ptr;
        }

        public static implicit operator string(StringWrapper wrapper)
        {
            return wrapper.nativeUtf8Ptr == IntPtr.Zero ? "" : Marshal.PtrToStringUTF8(wrapper.nativeUtf8Ptr);
        }

        public override string ToString() => this;
    }

    [StructLayout(LayoutKind.Sequential)]
    public partial struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
        public uint fileoffset;
        public int numchannels;
        public int defaultfrequency;
        public int format;
        public uint decodebuffersize;
        public int initialsubsound;
        public int numsubsounds;
        public IntPtr inclusionlist;
        public int inclusionlistnum;
        public IntPtr pcmreadcallback;
        public IntPtr pcmsetposcallback;
        public IntPtr nonblockcallback;
        public IntPtr dlsname;
        public IntPtr encryptionkey;
        public int maxpolyphony;
        public IntPtr userdata;
        public int suggestedsoundtype;
        public IntPtr fileuseropen;
        public IntPtr fileuserclose;
        public IntPtr fileuserread;
        public IntPtr fileuserseek;
        public IntPtr fileuserasyncread;
        public IntPtr fileuserasynccancel;
        public IntPtr fileuserdata;
        public int filebuffersize;
        public int channelorder;
        public IntPtr initialsoundgroup;
        public uint initialseekposition;
        public int initialseekpostype;
        public int ignoresetfilesystem;
        public uint audioqueuepolicy;
        public uint minmidigranularity;
        public int nonblockthreadid;
        public IntPtr fsbguid;
    }

    public partial struct Sound
    {
        public IntPtr handle;

        public Sound(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT release()
        {
            if (handle == IntPtr.Zero)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            // Release only zeroes the handle of this struct value and returns OK, or
            // ERR_INVALID_HANDLE when the handle is already zero; real FMOD frees the native sound
            // and leaves the handle field unchanged.
            handle = IntPtr.Zero;
            return RESULT.OK;
        }
    }

    public partial struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT createSound(IntPtr name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = new Sound();
            // No sound is ever created here: a zero pointer gives ERR_INVALID_PARAM, any other
            // name or data gives ERR_FILE_NOTFOUND, and the out sound keeps a zero handle, whereas
            // real FMOD loads the file or memory and returns a usable sound.
            return name_or_data == IntPtr.Zero ? RESULT.ERR_INVALID_PARAM : RESULT.ERR_FILE_NOTFOUND;
        }
    }

    internal static partial class Utf8
    {
        public static IntPtr Alloc(string text)
        {
            var bytes = Encoding.UTF8.GetBytes((text ?? "") + "\0");
            var ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            return ptr;
        }
    }
}
