/*
 * Shows one short message on a panel, coloured by severity, and hides it once a countdown measured
 * in real seconds runs out. The static helpers forward to the singleton and do nothing if none
 * exists. Messages are applied on the main thread. A new message replaces a visible one only if
 * its severity is at least as high. The component also moves the panel between the UI and Default
 * layers according to the render method and whether the engine is running.
 */
using DalvaRen.Utils;
using UnityEngine;
using UnityEngine.UI;
using static DalvaRen.Utils.Misc;

namespace DalvaRen.UI
{
    public class NotificationManager : MonoBehaviour
    {

        public static NotificationManager Ins;
        public const float RefCountDown = 4f;
        public float countDown;
        private float start;
        private MsgType currentType;

        /// <summary>
        /// Indexed by the MsgType value, so the entries must stay in enum order: Normal, Warning,
        /// Error.
        /// </summary>
        private Color[] colors = {
                Color.white, Color.yellow, Color.red
            };
        public GameObject ui;
        private Text text;
        public enum MsgType
        {
            Normal,
            Warning,
            Error
        }

        /// <summary>
        /// The static overload takes the countdown before the type, while the instance overload
        /// takes them in the reverse order.
        /// </summary>
        public static void Notify(string msg, float _countDown = 4f, MsgType type = MsgType.Normal)
        {
            Ins?.Notify(msg, type, _countDown);
        }

        public static void Show(string msg, MsgType type = MsgType.Normal)
        {
            Ins?.Notify(msg, type);
        }

        public void Notify(string msg, MsgType type = MsgType.Normal, float _countDown = RefCountDown)
        {
            Misc.RunInMainThread(() =>
            {
                // Precedence rule: while a Warning shows, a Normal message is dropped, but a
                // Warning or an Error replaces it. Once the panel hides, any message shows.
                if (!ui.activeSelf || type >= currentType)
                {
                    countDown = _countDown;
                    currentType = type;
                    text.text = msg;
                    text.color = colors[(int)currentType];
                    // Real time since startup ignores Time.timeScale, so the countdown keeps
                    // running while game time is scaled.
                    start = Time.realtimeSinceStartup;
                    ui.SetActive(true);
                }
            });
        }

        void Awake()
        {
            Ins = this;
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            // With any VR runtime set, the panel is drawn at half scale and moved to z -566.
            if (SettingManager.Ins.VrRuntime > (int)VRRuntime.None)
            {
                transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                ((RectTransform)transform).localPosition = new Vector3(0, 0, -566);
            }
        }

        void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only a change to the render method setting moves the panel to another layer.
            if (args.PropertyName == "RenderMethodId")
            {
                Misc.RunInMainThread(() =>
                {
                    AdjustLayer();
                });
            }
        }

        private void AdjustLayer()
        {
            gameObject.SetLayer(SettingManager.Ins.RenderMethod == 0 ? LayerMask.NameToLayer("UI")
                                        : LayerMask.NameToLayer("Default"));
        }

        void Start()
        {
            text = ui.GetComponentInChildren<Text>();
            currentType = MsgType.Normal;
            start = Time.realtimeSinceStartup;
            ui.SetActive(false);
            AdjustLayer();
            if (SettingManager.Ins.RenderMethod == 1)
            {
                // Under render method 1, the panel sits on Default while a game runs and on UI
                // otherwise.
                gameObject.SetLayer(Engine.Ins.IsRunning ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("UI"));
            }
            running = Engine.Ins.IsRunning;
        }

        private bool running;
        void Update()
        {
            // Hides the panel once more seconds than countDown have passed since the last accepted
            // message.
            if (text.enabled && Time.realtimeSinceStartup - start > countDown)
            {
                ui.SetActive(false);
            }

            // Re-applies the layer only when the engine's running state has changed since the last
            // frame.
            if (SettingManager.Ins.RenderMethod == 1 && running != Engine.Ins.IsRunning)
            {
                gameObject.SetLayer(Engine.Ins.IsRunning ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("UI"));
            }
            running = Engine.Ins.IsRunning;
        }
    }
}
