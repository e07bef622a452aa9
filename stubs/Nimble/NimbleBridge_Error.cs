// Stand-in for EA Nimble's error object (NimbleBridge_Error), for the console port.
public class NimbleBridge_Error
{
    private static readonly NimbleBridge_Error s_none = new NimbleBridge_Error();
    private readonly bool m_isNull;
    private readonly int m_code;
    private readonly string m_reason;
    private readonly NimbleBridge_Error m_cause;

    // The "no error" object the SDK hands back when a call worked.
    public static NimbleBridge_Error None { get { return s_none; } }

    private NimbleBridge_Error()
    {
        m_isNull = true;
        m_reason = string.Empty;
    }

    public NimbleBridge_Error(int code, string reason, NimbleBridge_Error cause = null)
    {
        m_code = code;
        m_reason = reason;
        m_cause = cause;
    }

    public bool IsNull() { return m_isNull; }
    public int GetCode() { return m_code; }
    public string GetReason() { return m_reason; }
    public NimbleBridge_Error GetCause() { return m_cause ?? s_none; }
}
