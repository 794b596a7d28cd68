/*
 * Serves reads and writes for two controller ports. Each port is either a gamepad, whose button
 * bits are shifted out one per read, or a light gun, sensed from the pixel under the mouse. A
 * write with bit 0 set holds the strobe. Both ports' states are refilled from getInput when the
 * strobe falls, and also on every gamepad read while the strobe is held.
 */
using DalvaRen.Utils;
using Unity.IL2CPP.CompilerServices;
#nullable enable
namespace DalvaRen.DefaultCore
{
  [Il2CppSetOption(Option.NullChecks, false)]
  [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public class Input
    {
        private bool strobe;
        public InputStateCallback getInput;
        public MousePosCallback mousePosCallback;
        public Core.GetColor getColor;
        private byte value;
        private int[] states = new int[2];
        private InputType[] devices = new InputType[2];
        public Input(){}
        public void SetDeviceType(InputType port1, InputType port2)
        {
            devices[0] = port1;
            devices[1] = port2;
        }
        public void Reset()
        {
            states[0] = states[1] = 0;
            strobe = false;
        }
        private void UpdateState()
        {
            // Both ports are reloaded together, whichever port triggered the reload.
            states[0] = getInput(0);
            states[1] = getInput(1);
        }

        public bool DetectZapperLight()
        {
            int x=0, y=0;
            mousePosCallback(ref x, ref y);
            var color = getColor(x, y);
            // The color is read as red in the low byte, green in the next and blue above. A sum
            // over 85 counts as light: 30+30+30 = 90 is lit, while 20+30+30 = 80 is not.
            int r = color & 0xff;
            int g = (color >> 8) & 0xff;
            int b = (color >> 16) & 0xff;
            return (r + g + b) > 85;
        }
        public byte InputRead(int i)
        {
            if (devices[i] == InputType.Gamepad)
            {
                value = (byte)(states[i] & 1);
                // The remaining bits move down, so the next read returns the next button.
                states[i] >>= 1;
                // While the strobe is held, the state is reloaded after every read, so reads keep
                // returning bit 0 of a fresh snapshot.
                if (strobe) UpdateState();
            }
            else
            {
                value = (byte)states[i];
                // Bit 3 set means no light was sensed; the port's state supplies the other bits.
                if (!DetectZapperLight())
                    value |= 0x08;
            } 
            return value;
        }
        public void InputWrite(byte data)
	    {
            bool oldStrobe = strobe;
            strobe = ((data & 1) == 1);
            // The reload happens only on a 1-to-0 transition, which latches the buttons at the
            // moment the strobe is released.
            if (oldStrobe && !strobe) UpdateState();
	    }
  }
}
