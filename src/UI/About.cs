/*
 * Fills an about panel with fixed product text and binds UI controls to data on 3D pattern objects
 * through reflection. About writes four labels on Awake and shows them. Binding links one UI
 * component to a named field or property of Pattern3D. Its chosen sync method copies values from
 * UI to pattern when dir is true, and from the pattern's refPattern3D to the UI when dir is false.
 * InitMaskObject puts a mask and a UIMask on each bound control, DetectMask sets masked when the
 * selected patterns disagree, and any user edit clears it, so a masked control does not overwrite
 * the differing values until it is edited.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI{
    public class About : MonoBehaviour
    {
        /// <summary>
        /// Needs at least four entries; Awake writes the first four and then activates every entry
        /// in the array.
        /// </summary>
        public Text[] texts;

        void Awake()
        {
            texts[0].text = "3dSenVR";
            texts[1].text = "Version 1.0.0";
            texts[2].text = "©2018 Valtedor Studio";
            texts[3].text = "All Rights Reserved.";

            foreach(Text t in texts){
                t.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// One instance ties a single control, or an array or grid of input fields, to one Pattern3D
    /// member named at construction.
    /// </summary>
    public class Binding
    {
        /// <summary>
        /// These three public sync methods are found by name in the static constructor;
        /// InitMaskObject compares sync against them with ==, so any other MethodInfo gets no masks
        /// or listeners.
        /// </summary>
        public static System.Reflection.MethodInfo defSync;
        public static System.Reflection.MethodInfo inputFieldAndVector;
        public static System.Reflection.MethodInfo inputFieldAndMatrix;

        private List<UnityEngine.UI.Selectable> masks;

        public Behaviour source;

        /// <summary>
        /// Property read from the source component, resolved on its runtime type.
        /// </summary>
        System.Reflection.PropertyInfo sP;

        System.Reflection.PropertyInfo dP;
        /// <summary>
        /// Only one of dF or dP is used: the field when Pattern3D has one by that name, otherwise
        /// the property.
        /// </summary>
        System.Reflection.FieldInfo dF;

        /// <summary>
        /// True when the selected patterns hold differing values; while maskEnable is true it
        /// blocks UI-to-pattern writes.
        /// </summary>
        public bool masked;
        public bool selected;
        public System.Reflection.MethodInfo sync;

        static Binding()
        {
            defSync = typeof(Binding).GetMethod("DefaultBind");
            inputFieldAndVector = typeof(Binding).GetMethod("InputFieldAndVector");
            inputFieldAndMatrix = typeof(Binding).GetMethod("InputFieldAndMatrix");
        }

        /// <summary>
        /// sync is assigned before InitMaskObject because that method branches on it. flag affects
        /// only the Pattern3D lookups; the source property uses GetProperty's default public
        /// instance search.
        /// </summary>
        public Binding(Behaviour _source, string sPN, string dPN, System.Reflection.MethodInfo _sync, GameObject _mask, System.Reflection.BindingFlags flag = (System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
        {
            source = _source;
            sP = source.GetType().GetProperty(sPN);
            dF = typeof(DalvaRen.Engine3D.Pattern3D).GetField(dPN, flag);
            if (dF == null) dP = typeof(DalvaRen.Engine3D.Pattern3D).GetProperty(dPN, flag);
            sync = _sync;
            masked = false;
            selected = false;
            InitMaskObject(_mask);
        }
        
        /// <summary>
        /// With dir false the value comes from obj.refPattern3D rather than from obj itself;
        /// SetDesValue makes the same switch.
        /// </summary>
        object GetDesValue(DalvaRen.Engine3D.Pattern3D obj, bool dir)
        {
            obj = dir ? obj : obj.refPattern3D;
            if (dF != null) return dF.GetValue(obj);
            else return dP.GetValue(obj);
        }

        void SetDesValue(DalvaRen.Engine3D.Pattern3D obj, object value, bool dir)
        {
            obj = dir ? obj : obj.refPattern3D;
            if (dF != null) dF.SetValue(obj, value);
            else dP.SetValue(obj, value);
        }

        public void InitMaskObject(GameObject _mask)
        {
            masks = new List<UnityEngine.UI.Selectable>();

            // Single-control case: one mask goes under the source, and the change listener is
            // picked by the exact runtime type, so only an InputField, Toggle or Dropdown gets
            // one.
            if (sync == defSync)
            {
                var mask = Object.Instantiate(_mask);
                mask.transform.SetParent(source.transform, false);
                mask.transform.SetAsLastSibling();
                masks.Add(source as Selectable);

                source.gameObject.AddComponent<UIMask>();
                UIMask uim = source.GetComponent<UIMask>();
                uim.bind = this;
                uim.image = mask;
                if (source.GetType() == typeof(UnityEngine.UI.InputField))
                {
                    (source as InputField).onValueChanged.AddListener(OnValueChanged);
                }
                else if (source.GetType() == typeof(Toggle))
                {
                    (source as Toggle).onValueChanged.AddListener(OnValueChanged);
                }
                else if (source.GetType() == typeof(Dropdown)){
                    (source as Dropdown).onValueChanged.AddListener(OnValueChanged);
                }
            }
            else if (sync == inputFieldAndVector)
            {
                // The source property must return an InputField[]; each field gets its own mask,
                // UIMask and change listener, all pointing back to this binding.
                var ifs = sP.GetValue(source) as InputField[];
                foreach (var i in ifs)
                {
                    var mask = Object.Instantiate(_mask);
                    mask.transform.SetParent(i.transform, false);
                    mask.transform.SetAsLastSibling();
                    masks.Add(i);

                    i.onValueChanged.AddListener(OnValueChanged);

                    i.gameObject.AddComponent<UIMask>();
                    UIMask uim = i.GetComponent<UIMask>();
                    uim.bind = this;
                    uim.image = mask;
                }
            }
            else if (sync == inputFieldAndMatrix)
            {
                // Same per-field setup, applied to every field of a jagged InputField[][].
                var iss = sP.GetValue(source) as InputField[][];
                foreach (var ifs in iss)
                {
                    foreach (var i in ifs)
                    {
                        var mask = Object.Instantiate(_mask);
                        mask.transform.SetParent(i.transform, false);
                        mask.transform.SetAsLastSibling();
                        masks.Add(i);

                        i.onValueChanged.AddListener(OnValueChanged);

                        i.gameObject.AddComponent<UIMask>();
                        UIMask uim = i.GetComponent<UIMask>();
                        uim.bind = this;
                        uim.image = mask;
                    }
                }
            }
        }
        /// <summary>
        /// Dispatches to whichever of DefaultBind, InputFieldAndVector or InputFieldAndMatrix sync
        /// holds; all three take (dir, des, maskEnable), so this argument array fits each of them.
        /// </summary>
        public void Sync(bool dir, DalvaRen.Engine3D.Pattern3D des, bool maskEnable = true)
        {
            sync.Invoke(this, new object[] { dir, des, maskEnable });
        }
        /// <summary>
        /// Any user edit clears masked, so the next UI-to-pattern sync is no longer skipped.
        /// </summary>
        void OnValueChanged(int v)
        {
            masked = false;
        }

        void OnValueChanged(bool v)
        {
            masked = false;
        }

        void OnValueChanged(string v)
        {
            masked = false;
        }

        public void DefaultBind(bool dir, DalvaRen.Engine3D.Pattern3D des, bool maskEnable = true)
        {
            if (dir)
            {
                // The target type comes from the field or property so the UI value can be
                // converted to it.
                System.Type pType = dF != null ? dF.FieldType : dP.PropertyType;
                if (!masked || !maskEnable)
                {
                    // Enums go through Enum.ToObject, so for example a Dropdown index 2 becomes
                    // the enum member whose value is 2; Convert.ChangeType cannot produce enums.
                    if (pType.IsEnum) {
                        SetDesValue(des,
                            System.Enum.ToObject(pType, sP.GetValue(source)),
                            dir
                        );
                    }
                    else {
                        // For example, InputField text "2.5" with a float target gives 2.5f; text
                        // that cannot be parsed throws.
                        SetDesValue(des,
                            System.Convert.ChangeType(sP.GetValue(source), pType),
                            dir
                        );
                    }
                }
            }
            else
            {
                // Pattern-to-UI ignores masked; the value is shown as text, bool or int depending
                // on the exact control type.
                if (source.GetType() == typeof(UnityEngine.UI.InputField))
                {
                    (source as InputField).SetValue(GetDesValue(des, dir).ToString());
                }
                else if (source.GetType() == typeof(Toggle))
                {
                    (source as Toggle).SetValue((bool)GetDesValue(des, dir));
                }
                else if (source.GetType() == typeof(Dropdown)){
                    (source as Dropdown).SetValue((int)GetDesValue(des, dir));
                }
            }
        }

        public void InputFieldAndVector(bool dir, DalvaRen.Engine3D.Pattern3D des, bool maskEnable = true)
        {
            if (dir)
            {
                if (!masked || !maskEnable)
                {
                    var ifs = sP.GetValue(source) as InputField[];
                    DalvaRen.Utils.PVector3 v = GetDesValue(des, dir) as DalvaRen.Utils.PVector3;
                    // Components are written through the indexer of the object GetDesValue
                    // returns, not through SetDesValue; Convert.ToSingle throws on empty or
                    // non-numeric text.
                    for (int i = 0; i < 3; ++i)
                        v[i] = System.Convert.ToSingle(ifs[i].text);
                }
            }
            else
            {
                var ifs = sP.GetValue(source) as InputField[];
                DalvaRen.Utils.PVector3 v = GetDesValue(des, dir) as DalvaRen.Utils.PVector3;
                for (int i = 0; i < 3; ++i)
                    ifs[i].SetValue(v[i].ToString());
            }
        }

        public void InputFieldAndMatrix(bool dir, DalvaRen.Engine3D.Pattern3D des, bool maskEnable = true)
        {
            if (dir)
            {
                if (!masked || !maskEnable)
                {
                    // Expects a 4x4 jagged grid in which iss[i][j] maps to m[i, j].
                    var iss = sP.GetValue(source) as InputField[][];
                    DalvaRen.Utils.PMatrix4x4 m = GetDesValue(des, dir) as DalvaRen.Utils.PMatrix4x4;
                    for (int i = 0; i < 4; ++i)
                    {
                        for (int j = 0; j < 4; ++j)
                            m[i, j] = System.Convert.ToSingle(iss[i][j].text);
                    }
                }
            }
            else
            {
                var iss = sP.GetValue(source) as InputField[][];
                DalvaRen.Utils.PMatrix4x4 m = GetDesValue(des, dir) as DalvaRen.Utils.PMatrix4x4;
                for (int i = 0; i < 4; ++i)
                {
                    for (int j = 0; j < 4; ++j)
                        iss[i][j].SetValue(m[i, j].ToString());
                }
            }
        }

        /// <summary>
        /// Compares each selected pattern's refPattern3D value with the first one's using Equals.
        /// With values 1 and 2, masked becomes true; if all are equal it becomes false. An empty
        /// list throws at index 0.
        /// </summary>
        public void DetectMask(List<DalvaRen.Engine3D.Pattern3D> selectedPatterns)
        {
            var v = GetDesValue(selectedPatterns[0], false);
            foreach(var p in selectedPatterns){
                if (!v.Equals(GetDesValue(p, false))){
                    masked = true;
                    return;
                }
            }
            masked = false;
        }

        public enum MT
        {
            Field,
            Property
        }
    }
}
