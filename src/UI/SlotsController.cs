using dkprotocol;

// The slot machine: a spin is asked of the server, one at a time; the reply ends the pending spin.
public static class SlotsController
{
    private static bool s_spinPending;
    private static bool s_registered;

    public static void SendRequestSpin()
    {
        if (!s_registered)
        {
            ClientNet.OnSlotSpinResponseReceived += OnSlotSpinResponse;
            s_registered = true;
        }
        if (s_spinPending)
            return;

        s_spinPending = true;
        ClientNet.SendMessageToUEP(MessageType.MsgType_SlotSpinRequest, new SlotSpinRequest(), ClientNet.Compression.None);
    }

    private static void OnSlotSpinResponse(SlotSpinResponse response)
    {
        s_spinPending = false;
    }
}
