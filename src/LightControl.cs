/*
 * Drives two directional lights from the light settings: the main light for the scene and a second
 * one limited to the GameUI layer, which copies the main light's values. Start restricts the UI
 * light to that layer and removes the layer from the main light's mask, so GameUI objects are not
 * lit by both. Setting changes only raise a flag, and the lights are rebuilt in the next Update.
 */
using DalvaRen.Utils;
using System.ComponentModel;
using UnityEngine;

namespace DalvaRen
{

    public class LightControl : MonoBehaviour
    {
        public static LightControl Ins;
        public Light lighting;
        public Light uiLighting;
        bool changed = false;
        void Awake()
        {
            Ins = this;
            if (lighting == null)
            {
                lighting = GetComponent<Light>();
            }
        }

        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnValueChanged;
            int layer = LayerMask.NameToLayer("GameUI");
            uiLighting.cullingMask = 1 << layer;
            // Clears the GameUI bit from the main light; this relies on the UI light's mask being
            // set on the line before.
            lighting.cullingMask &= ~uiLighting.cullingMask;
            UpdateLight();
        }

        void UpdateLight()
        {
            UpdateMainLight();
            UpdateUILight();
        }

        void UpdateMainLight()
        {
            lighting.transform.LookAt(SettingManager.Ins.Light.Direction);
            lighting.intensity = SettingManager.Ins.Light.Intensity;
            lighting.color = SettingManager.Ins.Light.Color;
            lighting.shadowStrength = 0.8f;
            // Scales both shadow biases with the scene scale; for example a scale of 2 gives 0.04.
            lighting.shadowBias = 0.02f*SettingManager.Ins.SceneScale;
            lighting.shadowNormalBias = 0.02f * SettingManager.Ins.SceneScale;
        }

        void UpdateUILight()
        {
            uiLighting.intensity = lighting.intensity;
            uiLighting.color = lighting.color;
            uiLighting.shadowStrength = lighting.shadowStrength;
            uiLighting.shadowBias = lighting.shadowBias;
            uiLighting.shadowNormalBias = lighting.shadowNormalBias;
            // Copies the main light's world rotation into the UI light's local rotation, so the UI
            // light's direction is taken relative to its parent.
            uiLighting.transform.localRotation = lighting.transform.rotation;
        }

        /// <summary>
        /// Reacts only to the four named properties; any other change leaves the lights as they
        /// are.
        /// </summary>
        public void OnValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if(args.PropertyName == "Light.DirectionId")
            {
                changed = true;
            }
            else if(args.PropertyName== "Light.IntensityId")
            {
                changed = true;
            }
            else if(args.PropertyName=="Light.ColorId")
            {
                changed = true;
            }
            else if(args.PropertyName=="SceneScaleId")
            {
                changed=true;
            }
        }

        public Color32 Color
        { 
            get
            {
                return lighting.color;
            }
            set
            {
                // Sets both lights at once without touching the settings, so a later light setting
                // change overwrites this color.
                uiLighting.color=lighting.color = value;
            }
        }

        void Update()
        {
            if(changed)
            {
                UpdateLight();
                changed=false;
            }
        }
    }
}
