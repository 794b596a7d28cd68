/*
 * Renders one backdrop mesh whose size, offset, color and shadow flag are set through public
 * properties and pushed onto the renderer and transform each frame. Awake sets Ins and caches the
 * renderer and its shared material. Start resets everything to defaults and runs that reset again
 * each time Engine.Ins.onEnd fires. The per-axis float properties forward to the PVector3 fields,
 * so callers can change one component at a time.
 */
using UnityEngine;
using DalvaRen.Utils;

namespace DalvaRen {

    // Add a backdrop to cover the scene

    [RequireComponent(typeof(MeshRenderer))]
    public class Backdrop : MonoBehaviour {

        /// <summary>
        /// Set in Awake to the Backdrop that woke last, so other code can reach it without a
        /// reference.
        /// </summary>
        public static Backdrop Ins { get; private set; }

        public PVector3 Size = new PVector3(Vector3.one);
        public PVector3 Offset = new PVector3(Vector3.zero);

        public bool Enable { get; set; }
        public Color Color { get; set; }
        public bool RecvShadow { get; set; }

        private MeshRenderer render;
        /// <summary>
        /// This is the renderer's shared material, so the color written in Update changes every
        /// renderer that uses it.
        /// </summary>
        private Material mal;

        // Runtime -------------------------------------------------------------------------+

        private void Awake() {
            Ins = this;
            render = GetComponent<MeshRenderer>();
            mal = render.sharedMaterial;

            RecvShadow = true;
            Enable = false;
        }

        private void Start() {
            OnEnd();
            Engine.Ins.onEnd += OnEnd;
        }

        private void OnEnd() {
            // By default the backdrop has a local scale of 256 by 240 by 1, is black, and stays
            // hidden until something sets Enable.
            Size.content = new Vector3(256, 240, 1);
            Offset.content = Vector3.zero;
            Color = Color.black;
            RecvShadow = true;
            Enable = false;
        }

        private void Update() {
            // Visibility is synced before the early return, so disabling hides the backdrop at
            // once, while color, offset, size and shadow changes wait until it is enabled again.
            if(render.enabled != Enable) render.enabled = Enable;
            if(!Enable) return;

            // Update Backdrop material
            if(mal.color != Color) {
                mal.color = Color;
            }

            // Apply it to game
            if(transform.localPosition != Offset) {
                transform.localPosition = Offset;
            }

            if(transform.localScale != Size) {
                transform.localScale = Size;
            }

            if(RecvShadow != render.receiveShadows) {
                render.receiveShadows = RecvShadow;
            }

        }

        public float SizeX {
            get { return Size.x; }
            set { Size.x = value; }
        }

        public float SizeY {
            get { return Size.y; }
            set { Size.y = value; }
        }

        public float SizeZ {
            get { return Size.z; }
            set { Size.z = value; }
        }

        public float OfsX {
            get { return Offset.x; }
            set { Offset.x = value; }
        }

        public float OfsY {
            get { return Offset.y; }
            set { Offset.y = value; }
        }

        public float OfsZ {
            get { return Offset.z; }
            set { Offset.z = value; }
        }

    }

}
