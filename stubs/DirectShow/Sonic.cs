// Stand-in for the Sonic helpers of the DirectShow base-class library: HRESULT and the COM and
// DirectShow result codes the filter uses.
namespace Sonic
{
    public struct HRESULT
    {
        private readonly int value;

        public HRESULT(int value)
        {
            this.value = value;
        }

        public static implicit operator int(HRESULT hr)
        {
            return hr.value;
        }

        public static implicit operator HRESULT(int hr)
        {
            return new HRESULT(hr);
        }

        public override string ToString()
        {
            return "0x" + value.ToString("X8");
        }
    }

    public class COMHelper
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int NOERROR = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int VFW_E_INVALIDMEDIATYPE = unchecked((int)0x80040200);
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_RUNTIME_ERROR = unchecked((int)0x8004020B);
        public const int VFW_E_NO_CLOCK = unchecked((int)0x80040213);
        public const int VFW_E_WRONG_STATE = unchecked((int)0x80040227);
        public const int VFW_E_TYPE_NOT_ACCEPTED = unchecked((int)0x8004022A);
        public const int VFW_E_SAMPLE_REJECTED_EOS = unchecked((int)0x8004022D);
        public const int VFW_E_SAMPLE_TIME_NOT_SET = unchecked((int)0x80040249);
        public const int VFW_S_STATE_INTERMEDIATE = 0x00040237;

        public static bool FAILED(int hr)
        {
            return hr < 0;
        }

        public static bool SUCCEEDED(int hr)
        {
            return hr >= 0;
        }
    }
}
