/*
 * Runs a pixel texture editor for the shape currently selected in FrameManager. SyncToUI copies
 * that shape's texture into a working TextureData, and SyncFromUI writes the edits back. Grid
 * clicks go to the active draw tool. Every tool shares one DrawContext, so the color, format and
 * picker set here are what the tools use. Each edit rebuilds the shown Sprite through DrawTex,
 * while Update calls DrawUI every frame to restyle the buttons from that shared state.
 */
using System;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace DalvaRen.UI
{
    /// <summary>
    /// Shared by the four draw tools and this controller. In Indexed format color is a palette
    /// index; in Direct format it is a packed color from TextureData.Color2Int. OnNewColorClick
    /// sets newColor with the same encoding.
    /// </summary>
    public class DrawContext
    {
        public TextureData tex;
        public int color;
        public int newColor;
        public ColorPicker picker;

        /// <summary>
        /// Compared against the int-cast ColorFormat values, so every format check here goes
        /// through this cast.
        /// </summary>
        public int texFormat => (int) tex.format;
    }

    public class TexEditorController : MonoBehaviour, IScrollHandler
    {
        /// <summary>
        /// The source rectangle (start and length) read from the sX/sY/lX/lY fields at copy time.
        /// OnPasteClick reuses it.
        /// </summary>
        int cacheSX;
        int cacheSY;
        int cacheLX;
        int cacheLY;
        /// <summary>
        /// Used instead of the shape palette when bindColor is on. It is indexed by color index, so
        /// it covers indexes 0 to 4.
        /// </summary>
        static Color[] defColors = new[] {Color.black, Color.red, Color.green, Color.blue, Color.white};

        /// <summary>
        /// Bounds for size, the on-screen pixels per texel, used by both the initial fit and scroll
        /// zoom.
        /// </summary>
        const int minSize = 2;
        const int maxSize = 64;

        public RectTransform viewPort;
        public RectTransform container;
        public EditorController editor;
        public GridMesh grid;
        public Image img;
        [SerializeField] InputField sizeX;
        [SerializeField] InputField sizeY;
        public Button[] sizeButtons;
        public Button[] colorButtons;
        public GameObject sizeContainer;
        [SerializeField] Toggle bindColor;

        public TextureData texData;
        Texture2D tex;
        public ColorPicker picker;
        public Button selectedColor;
        public Button copyButton;
        public Button pasteButton;
        public Button reverseButton;
        public Dropdown mode;
        public Dropdown emptyColor;

        /// <summary>
        /// Static, so it acts as one clipboard shared by every TexEditorController instance.
        /// </summary>
        static TextureData cacheTex = TextureData.CreateBig();
        DrawContext dc;
        IDrawTool[] drawTools;
        IDrawTool currentTool;

        float size;

        int[] penSizes;

        PenTool penTool;
        FillTool fillTool;
        ColorReplaceTool replaceTool;
        ColorPickerTool pickerTool;
        [SerializeField] InputField sX;
        [SerializeField] InputField sY;
        [SerializeField] InputField lX;
        [SerializeField] InputField lY;
        [SerializeField] Text info;

        /// <summary>
        /// Null when no shape is selected; most handlers return early in that case.
        /// </summary>
        static Pattern3D pattern3D => FrameManager.Ins.SelectedShape3D;

        /// <summary>
        /// dc must exist before the tools are built, because each tool is constructed around it.
        /// </summary>
        void Awake()
        {
            texData = TextureData.CreateBig();
            dc = new DrawContext()
            {
                tex = texData,
                color = 0,
                picker = picker
            };

            penTool = new PenTool(dc)
            {
                sizeX = 1,
                sizeY = 1
            };
            fillTool = new FillTool(dc);
            pickerTool = new ColorPickerTool(dc);
            replaceTool = new ColorReplaceTool(dc);
            // OnToolChanged indexes this array, so this order is the order of tool choices: 0 pen,
            // 1 fill, 2 replace, 3 color picker.
            drawTools = new IDrawTool[] {penTool, fillTool, replaceTool, pickerTool};
            currentTool = drawTools[0];
            picker.gameObject.SetActive(false);

            penSizes = new int[sizeButtons.Length];
            for (int i = 0; i < penSizes.Length; i++)
            {
                // Each pen size comes from its button's label text, so the labels must be integers
                // or Convert.ToInt32 throws here.
                penSizes[i] = Convert.ToInt32(sizeButtons[i].GetComponentInChildren<Text>().text);
            }

            for (int i = 0; i < sizeButtons.Length; i++)
            {
                AddSizeHandler(i);
            }

            for (int i = 0; i < colorButtons.Length; i++)
            {
                AddColorHandler(i);
            }

            sizeX.onValueChanged.AddListener(OnSizeChanged);
            sizeY.onValueChanged.AddListener(OnSizeChanged);
            bindColor.onValueChanged.AddListener(OnBindColorChanged);
        }

        void Start()
        {
            // After this subscription, SyncToUI reloads the editor whenever FrameManager reports a
            // newly tracked pattern.
            FrameManager.Ins.onNewPatternTracked += SyncToUI;
        }

        void OnEnable()
        {
            // Paired with OnDisable so the picker and grid call back only while the editor is
            // active.
            picker.OnChange.AddListener(OnPickerChanged);
            grid.OnClick += OnGridClick;
        }

        void OnDisable()
        {
            picker.OnChange.RemoveListener(OnPickerChanged);
            grid.OnClick -= OnGridClick;
        }

        void AddSizeHandler(int i)
        {
            // The index arrives as a parameter, so each lambda captures its own value rather than
            // a loop variable.
            sizeButtons[i].onClick.AddListener(() => { OnSizeClick(i); });
        }

        void AddColorHandler(int i)
        {
            colorButtons[i].onClick.AddListener(() => { OnColorClick(i); });
        }

        void OnPickerChanged(Color32 c)
        {
            // Picker changes affect the drawing color only in Direct format; alpha is forced to 0
            // before packing.
            if (dc.texFormat == (int) ColorFormat.Direct)
            {
                dc.color = TextureData.Color2Int(new Color32(c.r, c.g, c.b, 0));
            }
        }

        void OnSizeClick(int index)
        {
            sizeX.text = penSizes[index].ToString();
            sizeY.text = penSizes[index].ToString();

            DrawGrid();
        }

        public void OnColorClick(int index)
        {
            // In Indexed format the button index is the color. In Direct format index 0 becomes 0,
            // the empty value, and any other index becomes the packed palette color.
            if (dc.texFormat == (int) ColorFormat.Indexed)
            {
                dc.color = index;
                dc.picker.Color32 = GetRealColor(dc.color);
            }
            else
            {
                dc.color = index != 0 ? TextureData.Color2Int(GetRealColor(index)) : 0;
                dc.picker.Color32 = TextureData.Int2Color(dc.color);
            }
        }

        public void OnNewColorClick(int index)
        {
            if (dc.texFormat == (int) ColorFormat.Indexed)
            {
                dc.newColor = index;
            }
            else
            {
                dc.newColor = index != 0 ? TextureData.Color2Int(GetRealColor(index)) : 0;
            }
        }

        void OnBindColorChanged(bool value)
        {
            DrawTex();
        }

        void OnSizeChanged(string value)
        {
            // Empty or non-numeric text, which can happen while the field is being edited, keeps
            // the last size.
            if (int.TryParse(sizeX.text, out int x))
                penTool.sizeX = x;
            if (int.TryParse(sizeY.text, out int y))
                penTool.sizeY = y;
        }

        public static Color32 GetRealColor(int index)
        {
            if (pattern3D == null)
            {
                return Color.black;
            }

            // Each shape uses a block of four palette entries, and only the index's low two bits
            // select within it. For example, index 6 with palIndex 2 gives (6 & 3) + 8 = 10.
            return FrameManager.Ins.OnlineFrame.colorPalette.ToColor((index & 0x3) + pattern3D.shape.palIndex * 4);
        }

        public void OnCopyClick()
        {
            // The whole texture is cloned, and the rectangle to paste is recorded separately.
            cacheTex.CloneFrom(texData);
            cacheSX = int.Parse(sX.text);
            cacheSY = int.Parse(sY.text);
            cacheLX = int.Parse(lX.text);
            cacheLY = int.Parse(lY.text);
        }

        public void OnPasteClick()
        {
            var sx = int.Parse(sX.text);
            var sy = int.Parse(sY.text);
            // The cached rectangle is placed at the start position currently typed into sX/sY.
            texData.SetRect(cacheTex, sx, sy, cacheSX, cacheSY, cacheLX, cacheLY);
            DrawTex();
        }

        public void OnRestoreClick()
        {
            if (pattern3D != null)
            {
                // Resets the working texture to the shape's default texture, discarding all edits.
                texData.CloneFrom(pattern3D.defTex);
                DrawTex();
            }
        }

        public void OnSelectColor()
        {
            if (dc.texFormat == (int) ColorFormat.Direct)
            {
                picker.gameObject.SetActive(!picker.gameObject.activeSelf);
            }
            else
            {
                picker.gameObject.SetActive(false);
            }
        }

        public void OnToolChanged(int index)
        {
            currentTool = drawTools[index];
        }

        /// <summary>
        /// Index 1 converts the working texture to Direct format using the shape palette. Any other
        /// index reloads defTex and drops edits. dc.color is reset to a value valid in the new
        /// encoding.
        /// </summary>
        public void OnModeChanged(int index)
        {
            if (pattern3D == null)
            {
                return;
            }

            if (index == 1)
            {
                texData.ToDirectFormat(pattern3D.shape.palIndex);
                dc.color = TextureData.Color2Int(picker.Color32);
            }
            else
            {
                texData.CloneFrom(pattern3D.defTex);
                dc.color = 0;
            }

            picker.gameObject.SetActive(false);
            DrawTex();
        }

        public void OnReverseClick()
        {
            if (pattern3D == null)
            {
                return;
            }

            // Inside the default texture's shape, painted texels are cleared and empty ones get
            // the default color back; in Direct format that color is first packed from the
            // palette. Texels outside the shape are always cleared.
            var src = pattern3D.defTex;
            for (int x = 0; x < texData.w; x++)
            {
                for (int y = 0; y < texData.h; y++)
                {
                    if (src.GetPixel(x, y) != 0)
                    {
                        if (texData.GetPixel(x, y) != 0)
                        {
                            texData.SetPixel(x, y, 0);
                        }
                        else if (dc.texFormat == (int) ColorFormat.Indexed)
                        {
                            texData.SetPixel(x, y, src.GetPixel(x, y));
                        }
                        else
                        {
                            int c = src.GetPixel(x, y);
                            if (c != 0)
                            {
                                c = TextureData.Color2Int(GetRealColor(c));
                            }
                            else
                            {
                                c = 0;
                            }

                            texData.SetPixel(x, y, c);
                        }
                    }
                    else
                    {
                        texData.SetPixel(x, y, 0);
                    }
                }
            }

            DrawTex();
        }


        void OnGridClick(IntVector2 pos)
        {
            // Grid rows are flipped into texture rows. For example, with h = 16, grid row 0
            // becomes texture row 15.
            currentTool.Do(pos.x, texData.h - 1 - pos.y);
            DrawTex();
        }

        void DrawTex()
        {
            if (pattern3D == null)
            {
                return;
            }

            // A new Texture2D and Sprite are created on every redraw, the last ones destroyed, and
            // bound mode draws with the fixed defColors instead of the shape's palette.
            if (tex != null)
            {
                Destroy(img.sprite);
                Destroy(tex);
            }
            // When bindColor is off, null is passed for the colors, and ToTexture receives the
            // shape's palIndex.
            tex = texData.ToTexture(pattern3D.shape.palIndex, bindColor.isOn ? defColors : null, 220);
            tex.Apply();
            img.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }

        public void SyncFromUI()
        {
            if (pattern3D == null)
            {
                return;
            }

            // Writes the edits and the empty-color dropdown choice back into the selected shape.
            pattern3D.tex.CloneFrom(texData);
            pattern3D.emptyColor = (sbyte) emptyColor.value;
        }

        public void SyncToUI()
        {
            if (pattern3D == null)
            {
                this.img.sprite = null;
                return;
            }

            // Loading a shape resets the copy rectangle to the full texture and resets the color
            // to 0.
            texData.CloneFrom(pattern3D.tex);
            sX.text = "0";
            sY.text = "0";
            lX.text = texData != null ? texData.w.ToString() : "0";
            lY.text = texData != null ? texData.h.ToString() : "0";
            sizeX.SetValue(penTool.sizeX.ToString());
            sizeY.SetValue(penTool.sizeY.ToString());
            emptyColor.value = pattern3D.emptyColor;
            dc.color = 0;

            // Fits the texture to the viewport, then clamps the scale. For example, a 400x300
            // viewport with a 32x16 texture gives 12.5 and 18.75; the smaller, 12.5, is kept
            // within 2..64.
            Vector2 s = new Vector2(viewPort.rect.width / texData.w, viewPort.rect.height / texData.h);
            size = Mathf.Min(s.x, s.y);
            size = Mathf.Clamp(size, minSize, maxSize);

            info.text = "Shape palette : " + pattern3D.Palette;
            DrawTex();
            DrawGrid();
        }

        void DrawUI()
        {
            if (pattern3D == null)
            {
                return;
            }

            // Runs every frame from Update, so the button styles always follow the current dc,
            // bindColor and pen state.
            mode.SetValue(dc.texFormat);

            // 选中的颜色
            selectedColor.GetComponentInChildren<Text>().text = dc.color.ToString();
            Color32 col = Color.black;
            if (dc.texFormat == (int) ColorFormat.Direct)
            {
                col = TextureData.Int2Color(dc.color);
            }
            else
            {
                col = bindColor.isOn ? defColors[dc.color] : GetRealColor(dc.color);
            }

            ColorBlock cb = selectedColor.colors;
            cb.normalColor = cb.selectedColor = col;
            cb.pressedColor = cb.highlightedColor = col;
            selectedColor.colors = cb;
            // 颜色按钮
            for (int i = 0; i < colorButtons.Length; i++)
            {
                cb = colorButtons[i].colors;
                var col2 = bindColor.isOn ? defColors[i] : (Color)GetRealColor(i);
                cb.normalColor = cb.selectedColor = col2;
                cb.pressedColor = cb.highlightedColor = col2;
                colorButtons[i].colors = cb;


                // A color button whose color equals the selected color is switched to Simple,
                // which sets it apart from the others.
                if (col2 == selectedColor.colors.normalColor)
                {
                    colorButtons[i].image.type = Image.Type.Simple;
                }
                else
                {
                    colorButtons[i].image.type = Image.Type.Sliced;
                }

                // Label text uses the inverse of the button color so it stays readable on any
                // fill.
                colorButtons[i].GetComponentInChildren<Text>().color =
                    new Color(1.0f - col2.r, 1.0f - col2.g, 1.0f - col2.b, 1.0f);
            }

            // 笔刷按钮
            for (int i = 0; i < sizeButtons.Length; i++)
            {
                cb = sizeButtons[i].colors;
                Color c2;
                // A size button is gray only when the pen is square and its size matches that
                // button.
                if (penSizes[i] == penTool.sizeX && penTool.sizeX == penTool.sizeY)
                {
                    c2 = Color.gray;
                }
                else
                {
                    c2 = Color.white;
                }

                cb.normalColor = cb.selectedColor = c2;
                cb.pressedColor = cb.highlightedColor = c2;
                sizeButtons[i].colors = cb;
            }

            // Pasting is enabled only when the clipboard texture can be copied into the working
            // texture.
            pasteButton.interactable = texData.CanCopyFrom(cacheTex);
            sizeContainer.SetActive(currentTool == penTool);
        }

        void DrawGrid()
        {
            // The container is sized to size times the texture dimensions, so the grid and image
            // scale together.
            this.container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size * texData.h);
            this.container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size * texData.w);
            this.grid.DrawGrid(size);
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (eventData.scrollDelta.y != 0)
            {
                if (eventData.scrollDelta.y > 0)
                {
                    // Each scroll step zooms by 10% and is clamped. For example, 10 becomes 11,
                    // and 60 would become 64, not 66.
                    size = Mathf.Clamp(size * 1.1f, minSize, maxSize);
                }
                else
                {
                    size = Mathf.Clamp(size / 1.1f, minSize, maxSize);
                }

                DrawTex();
                DrawGrid();
            }
        }

        void Update()
        {
            DrawUI();
        }
    }
}
