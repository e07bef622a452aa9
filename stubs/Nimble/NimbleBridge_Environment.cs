// Stand-in for EA Nimble's Synergy and application environments (NimbleBridge_SynergyEnvironment, NimbleBridge_ApplicationEnvironment), for the console port.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NimbleBridge_SynergyEnvironment
{
    private static readonly NimbleBridge_SynergyEnvironment s_component = new NimbleBridge_SynergyEnvironment();
    private static readonly System.Random s_random = new System.Random();
    private string m_eaDeviceId;
    private string m_synergyId;
    private bool m_updateInProgress;

    public static NimbleBridge_SynergyEnvironment GetComponent() { return s_component; }

    public bool IsDataAvailable() { return m_synergyId != null; }
    public bool IsUpdateInProgress() { return m_updateInProgress; }
    public string GetEADeviceId() { return m_eaDeviceId; }
    public string GetSynergyId() { return m_synergyId; }

    // The Synergy servers hand out the device and Synergy ids; the answer arrives on a later frame.
    public void CheckAndInitiateSynergyEnvironmentUpdate()
    {
        if (m_updateInProgress)
        {
            return;
        }
        m_updateInProgress = true;
        Engine.After(0f, () =>
        {
            if (m_synergyId == null)
            {
                m_eaDeviceId = Guid.NewGuid().ToString("N").ToUpperInvariant();
                // Made up locally once per run rather than fetched from a server.
                m_synergyId = (100000000L + (long)(s_random.NextDouble() * 899999999L)).ToString();
            }
            m_updateInProgress = false;
            NimbleBridge_NotificationCenter.Post("nimble.environment.notification.startup_requests_finished", new Dictionary<string, object> { { "result", "1" } });
        });
    }
}

public class NimbleBridge_ApplicationEnvironment
{
    private static readonly NimbleBridge_ApplicationEnvironment s_component = new NimbleBridge_ApplicationEnvironment();
    /// <summary>
    /// A fixed bundle id, while the real component reports the running application's own id from
    /// the platform.
    /// </summary>
    private const string c_BUNDLE_ID = "com.ea.game.dungeonkeeper_row";

    public static NimbleBridge_ApplicationEnvironment GetComponent() { return s_component; }

    public string GetApplicationBundleId() { return c_BUNDLE_ID; }
}
