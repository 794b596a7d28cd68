using System;
using Valve.VR;

namespace DalvaRen
{
    /// <summary>
    /// Relays the SteamVR dashboard opening and closing as OnStartMenu and OnQuitMenu.
    /// </summary>
    public class OpenVRAgent
    {
        public static OpenVRAgent Ins { get; } = new OpenVRAgent();

        public event Action OnStartMenu = delegate { };
        public event Action OnQuitMenu = delegate { };

        OpenVRAgent()
        {
            SteamVR_Events.System(EVREventType.VREvent_DashboardActivated).Listen(ev => OnStartMenu());
            SteamVR_Events.System(EVREventType.VREvent_DashboardDeactivated).Listen(ev => OnQuitMenu());
        }
    }
}
