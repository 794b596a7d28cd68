/*
 * Binds the render settings panel to SettingManager in both directions. Start copies the current
 * settings into the widgets and subscribes to PropertyChanged. OnSettingChanged refreshes the
 * widget whose property name arrives, and the public callbacks write widget edits back. The
 * clipping and layer dropdowns only choose which entry of an indexed setting the numeric fields
 * show and edit.
 */
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DalvaRen.Engine3D;
using DalvaRen.Utils;

namespace DalvaRen.UI
{
    public class RenderController : MonoBehaviour
    {
        public TMP_InputField dirX, dirY, dirZ;
        public Slider lightIntensity;
        public UnityEngine.UI.Dropdown defLayer, clipping, layer;
        public TMP_InputField clippingValue, depthLayerValue;
        public UnityEngine.UI.Dropdown alignmenLayerValue;
        public UnityEngine.UI.Dropdown renderMode;
        public UnityEngine.UI.Toggle bgColor, shadow;

        private void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;

            // Typing in the numeric fields is filtered through Validator.RealNumber.
            depthLayerValue.onValidateInput += Validator.RealNumber;
            clippingValue.onValidateInput += Validator.RealNumber;
            dirX.onValidateInput += Validator.RealNumber;
            dirY.onValidateInput += Validator.RealNumber;
            dirZ.onValidateInput += Validator.RealNumber;

            dirX.SetValue(SettingManager.Ins.Light.Direction.x.ToString());//初始设定值
            dirY.SetValue(SettingManager.Ins.Light.Direction.y.ToString());
            dirZ.SetValue(SettingManager.Ins.Light.Direction.z.ToString());
            lightIntensity.SetValue(SettingManager.Ins.Light.Intensity);
            // The dropdown index is the enum value minus 2, and DefLayerChanged adds the 2 back.
            // Option 0 matches ZLayer value 2.
            defLayer.SetValue((int)SettingManager.Ins.Layer.DefLayer - 2);

            // This reads clipping.value, so the clipping dropdown's selection must already be set
            // when Start runs.
            clippingValue.SetValue(SettingManager.Ins.Clipping[clipping.value].ToString());
            // The layer dropdown is offset by one: option 0 edits Layer[1], option 1 edits
            // Layer[2]. No option reaches Layer[0].
            depthLayerValue.SetValue(SettingManager.Ins.Layer[layer.value + 1].Offset.ToString());
            alignmenLayerValue.SetValue((int)SettingManager.Ins.Layer[layer.value + 1].Aligned);
            renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            bgColor.SetValue(SettingManager.Ins.BgColor);
            shadow.SetValue(SettingManager.Ins.Shadow);
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        { //双向数据绑定
            // Property names are compared as literal strings. An unmatched name changes no widget.
            if (args.PropertyName == "Light.DirectionId")
            {
                dirX.SetValue(SettingManager.Ins.Light.Direction.x.ToString());
                dirY.SetValue(SettingManager.Ins.Light.Direction.y.ToString());
                dirZ.SetValue(SettingManager.Ins.Light.Direction.z.ToString());
            }
            else if (args.PropertyName == "Light.IntensityId")
            {
                lightIntensity.SetValue(SettingManager.Ins.Light.Intensity);
            }
            else if (args.PropertyName == "Layer.DefLayer")
            {
                defLayer.SetValue((int)SettingManager.Ins.Layer.DefLayer - 2);
            }
            else if (args.PropertyName == "Clipping")
            {
                // Only the field for the clipping entry selected now is refreshed.
                clippingValue.SetValue(SettingManager.Ins.Clipping[clipping.value].ToString());
            }
            else if (args.PropertyName == "Layer.Offset")
            {
                depthLayerValue.SetValue(SettingManager.Ins.Layer[layer.value + 1].Offset.ToString());
            }
            else if (args.PropertyName == "Layer.Aligned")
            {
                alignmenLayerValue.SetValue((int)SettingManager.Ins.Layer[layer.value + 1].Aligned);
            }
            else if (args.PropertyName == "RenderModeId")
            {
                renderMode.SetValue((int)SettingManager.Ins.RenderMode);
            }
            else if (args.PropertyName == "BgColorId")
            {
                bgColor.SetValue(SettingManager.Ins.BgColor);
            }
            else if (args.PropertyName == "ShadowId")
            {
                shadow.SetValue(SettingManager.Ins.Shadow);
            }
        }

        #region 公共回调
        /// <summary>
        /// All three axis fields are re-parsed on any edit; the RealNumber validator limits the
        /// typed characters, and a text such as "-" or an empty field leaves the direction as it
        /// is.
        /// </summary>
        public void LightDirChanged(string value)
        {
            if (float.TryParse(dirX.text, out float x) && float.TryParse(dirY.text, out float y) && float.TryParse(dirZ.text, out float z))
                SettingManager.Ins.Light.Direction = new Vector3(x, y, z);
        }
        public void DefLayerChanged(int value)
        {
            // The inverse of the minus 2 used when loading. Option 1 stores ZLayer 3.
            SettingManager.Ins.Layer.DefLayer = (ZLayer)(value + 2);
        }
        public void IntensityChanged(float value)
        {
            SettingManager.Ins.Light.Intensity = value;
        }
        public void ClippingChanged(int value)
        {
            // Switching the clipping entry only reloads the field text and stores nothing.
            clippingValue.text = SettingManager.Ins.Clipping[value].ToString();
        }
        public void ClippingValueChanged(string str)
        {
            // Text that does not parse, such as an empty field, leaves the stored value as it is.
            if (float.TryParse(str, out float v))
                SettingManager.Ins.Clipping[clipping.value] = v;
        }
        public void LayerChanged(int value)
        {
            // Reads layer.value rather than the argument, and reloads both the offset field and
            // the alignment dropdown for the selected layer.
            depthLayerValue.text = SettingManager.Ins.Layer[layer.value + 1].Offset.ToString();
            alignmenLayerValue.value = (int)SettingManager.Ins.Layer[layer.value + 1].Aligned;
        }
        public void RenderModeChanged(int value)
        {
            // The dropdown index is cast straight to RenderAlgo, so the option order must match
            // the enum order.
            SettingManager.Ins.RenderMode = (RenderAlgo)value;
        }
        public void DepthLayerValueChanged(string str)
        {
            if (float.TryParse(str, out float v))
                SettingManager.Ins.Layer[layer.value + 1].Offset = v;
        }
        public void AlignmentLayerValueChanged(int value)
        {
            // The same direct cast, to Alignment, for the layer the layer dropdown selects.
            SettingManager.Ins.Layer[layer.value + 1].Aligned = (Alignment)value;
        }
        public void BgColorChanged(bool value)
        {
            SettingManager.Ins.BgColor = value;
        }
        public void ShadowChanged(bool value)
        {
            SettingManager.Ins.Shadow = value;
        }
        #endregion
    }
}
