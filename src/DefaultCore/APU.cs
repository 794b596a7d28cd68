/*
 * Emulates the sound unit. Register writes from the bus set up two pulse voices, a triangle, a
 * noise voice and the DMC, which reads sample bytes through the bus. Clock advances them all by
 * CPU units and mixes one filtered sample whenever enough cycles have passed. Samples pass through
 * a pending array into a locked ring, and ReadAudioData empties that ring from another thread. A
 * frame sequencer inside Clock steps envelopes, linear and length counters and sweeps at fixed
 * cycle counts and can raise an interrupt, which UpdateIrq mirrors into irq_pending and reports to
 * the CPU. SaveState and LoadState write and read the same fields in the same order.
 */
using System;
using System.IO;

namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// Two pulses, triangle, noise and DMC, the frame counter and its IRQ. Core clocks it with the
    /// CPU units of each scanline; samples go into a ring buffer that the audio thread drains.
    /// </summary>
    public class APU
    {
        /// <summary>
        /// Indexed by the top five bits of a length write (v &gt;&gt; 3), so its 32 entries cover
        /// every possible index.
        /// </summary>
        static readonly byte[] LengthTable = { 10, 254, 20, 2, 40, 4, 80, 6, 160, 8, 60, 10, 14, 12, 26, 14, 12, 16, 24, 18, 48, 20, 96, 22, 192, 24, 72, 26, 16, 28, 32, 30 };
        /// <summary>
        /// Bit `step` of the entry chosen by the two duty bits says whether the pulse is high at
        /// that step of its eight-step cycle; Output reads it as (DutyTable[duty] &gt;&gt; step)
        /// &amp; 1.
        /// </summary>
        static readonly int[] DutyTable = { 0x02, 0x06, 0x1E, 0xF9 };
        /// <summary>
        /// Noise timer reloads, picked by the low four bits of a write to 0x400E.
        /// </summary>
        static readonly ushort[] NoiseTable = { 4, 8, 16, 32, 64, 96, 128, 160, 202, 254, 380, 508, 762, 1016, 2034, 4068 };
        /// <summary>
        /// DMC timer reloads in CPU cycles, picked by the low four bits of a write to 0x4010; Reset
        /// starts from entry 0.
        /// </summary>
        static readonly ushort[] DmcTable = { 428, 380, 340, 320, 286, 254, 226, 214, 190, 160, 142, 128, 106, 84, 72, 54 };
        /// <summary>
        /// Pulse mixer curve indexed by the sum of both pulse outputs: 0..30, hence 31 entries.
        /// </summary>
        static readonly float[] PulseMix = new float[31];
        /// <summary>
        /// Triangle/noise/DMC mixer curve indexed by 3*triangle + 2*noise + dmcLevel, at most 3*15
        /// + 2*15 + 127 = 202, hence 203 entries.
        /// </summary>
        static readonly float[] TndMix = new float[203];

        /// <summary>
        /// Fills both curves once; index 0 stays 0 so silence mixes to 0. For example, PulseMix[15]
        /// = 95.52 / (8128/15 + 100) ≈ 95.52 / 641.9 ≈ 0.149.
        /// </summary>
        static APU()
        {
            for (int i = 1; i < PulseMix.Length; i++)
                PulseMix[i] = 95.52f / (8128f / i + 100f);
            for (int i = 1; i < TndMix.Length; i++)
                TndMix[i] = 163.67f / (24329f / i + 100f);
        }

        /// <summary>
        /// Envelope and length counter, shared by the pulses and the noise.
        /// </summary>
        class Voice
        {
            public int length, volume, envDivider, envDecay, timer, period;
            public bool enabled, halt, constant, envStart;

            /// <summary>
            /// Bit 0x20 is both the length halt and the envelope loop; bit 0x10 chooses the fixed
            /// volume over the decaying envelope, and the low nibble serves as either the fixed
            /// volume or the envelope's divider reload.
            /// </summary>
            public void WriteControl(byte v)
            {
                halt = (v & 0x20) != 0;
                constant = (v & 0x10) != 0;
                volume = v & 0x0F;
            }

            /// <summary>
            /// A length write while the voice is disabled keeps length at 0 but still restarts the
            /// envelope on the next quarter frame.
            /// </summary>
            public void WriteLength(byte v)
            {
                if (enabled) length = LengthTable[v >> 3];
                envStart = true;
            }

            /// <summary>
            /// Called each quarter frame. After a restart, decay begins at 15 and drops by one
            /// every volume+1 clocks. With volume 3 it falls one step every four quarter frames,
            /// and at 0 it either stays or, with halt set, wraps back to 15.
            /// </summary>
            public void ClockEnvelope()
            {
                if (envStart)
                {
                    envStart = false;
                    envDecay = 15;
                    envDivider = volume;
                }
                else if (envDivider == 0)
                {
                    envDivider = volume;
                    if (envDecay > 0) envDecay--;
                    else if (halt) envDecay = 15;
                }
                else envDivider--;
            }

            /// <summary>
            /// Called each half frame; length reaching 0 silences the voice, and halt freezes the
            /// count.
            /// </summary>
            public void ClockLength()
            {
                if (!halt && length > 0) length--;
            }

            /// <summary>
            /// Fixed volume when the constant flag is set, otherwise the current envelope level,
            /// 0..15.
            /// </summary>
            public int Volume => constant ? volume : envDecay;

            /// <summary>
            /// Load must read these fields in exactly this order; the subclasses append their own
            /// fields after the base ones.
            /// </summary>
            public virtual void Save(BinaryWriter w)
            {
                w.Write(length); w.Write(volume); w.Write(envDivider); w.Write(envDecay); w.Write(timer); w.Write(period);
                w.Write(enabled); w.Write(halt); w.Write(constant); w.Write(envStart);
            }

            public virtual void Load(BinaryReader r)
            {
                length = r.ReadInt32(); volume = r.ReadInt32(); envDivider = r.ReadInt32(); envDecay = r.ReadInt32(); timer = r.ReadInt32(); period = r.ReadInt32();
                enabled = r.ReadBoolean(); halt = r.ReadBoolean(); constant = r.ReadBoolean(); envStart = r.ReadBoolean();
            }
        }

        /// <summary>
        /// Pulse voice with sweep. Channel 0 subtracts one more on a negated sweep than channel 1,
        /// which is why the constructor takes the channel.
        /// </summary>
        class Pulse : Voice
        {
            public int duty, step, sweepPeriod, sweepShift, sweepDivider;
            public bool sweepEnabled, sweepNegate, sweepReload;
            readonly int negateExtra;

            public Pulse(int channel) { negateExtra = channel == 0 ? 1 : 0; }

            /// <summary>
            /// Period the sweep would move to. With period 0x100 and shift 2 the change is 0x40;
            /// negated, that gives 0xBF on channel 0 and 0xC0 on channel 1, otherwise 0x140.
            /// </summary>
            int Target
            {
                get
                {
                    int change = period >> sweepShift;
                    return sweepNegate ? period - change - negateExtra : period + change;
                }
            }

            /// <summary>
            /// reg is the low two bits of the address. Register 2 sets the low eight period bits,
            /// and register 3 sets the high three bits, loads the length and restarts the duty
            /// cycle at step 0.
            /// </summary>
            public void Write(int reg, byte v)
            {
                switch (reg)
                {
                    case 0: duty = v >> 6; WriteControl(v); break;
                    case 1:
                        sweepEnabled = (v & 0x80) != 0;
                        sweepPeriod = (v >> 4) & 7;
                        sweepNegate = (v & 0x08) != 0;
                        sweepShift = v & 7;
                        sweepReload = true;
                        break;
                    case 2: period = (period & 0x700) | v; break;
                    case 3: period = (period & 0xFF) | (v & 7) << 8; WriteLength(v); step = 0; break;
                }
            }

            /// <summary>
            /// Updates the period only when the divider has run out, the sweep is on with a
            /// non-zero shift and the target stays in range; a reload flag from register 1 restarts
            /// the divider without counting down.
            /// </summary>
            public void ClockSweep()
            {
                if (sweepDivider == 0 && sweepEnabled && sweepShift > 0 && period >= 8 && Target <= 0x7FF)
                    period = Target;
                if (sweepDivider == 0 || sweepReload)
                {
                    sweepDivider = sweepPeriod;
                    sweepReload = false;
                }
                else sweepDivider--;
            }

            /// <summary>
            /// The pulse timer runs at half the CPU clock.
            /// </summary>
            public void Run(int cycles)
            {
                // The timer may go negative by the leftover cycles, which carry into the next
                // reload, so long stretches from Clock advance several steps. With period 3 a step
                // comes every (3+1)*2 = 8 cycles.
                for (timer -= cycles; timer <= 0; timer += (period + 1) << 1)
                    step = (step + 1) & 7;
            }

            /// <summary>
            /// Muted by an empty length counter, a period under 8 or an out-of-range sweep target,
            /// even when the sweep is disabled.
            /// </summary>
            public int Output()
            {
                if (length == 0 || period < 8 || Target > 0x7FF || ((DutyTable[duty] >> step) & 1) == 0)
                    return 0;
                return Volume;
            }

            public override void Save(BinaryWriter w)
            {
                base.Save(w);
                w.Write(duty); w.Write(step); w.Write(sweepPeriod); w.Write(sweepShift); w.Write(sweepDivider);
                w.Write(sweepEnabled); w.Write(sweepNegate); w.Write(sweepReload);
            }

            public override void Load(BinaryReader r)
            {
                base.Load(r);
                duty = r.ReadInt32(); step = r.ReadInt32(); sweepPeriod = r.ReadInt32(); sweepShift = r.ReadInt32(); sweepDivider = r.ReadInt32();
                sweepEnabled = r.ReadBoolean(); sweepNegate = r.ReadBoolean(); sweepReload = r.ReadBoolean();
            }
        }

        /// <summary>
        /// Triangle voice. It has no envelope of its own; the shared halt flag doubles as the
        /// linear counter's control bit.
        /// </summary>
        class Triangle : Voice
        {
            public int linear, linearReload, step;
            public bool linearFlag;

            /// <summary>
            /// Called each quarter frame: a pending reload from 0x400B sets the counter, otherwise
            /// it counts down; the reload flag is kept only while halt is set.
            /// </summary>
            public void ClockLinear()
            {
                if (linearFlag) linear = linearReload;
                else if (linear > 0) linear--;
                if (!halt) linearFlag = false;
            }

            /// <summary>
            /// Runs at the full CPU clock (period+1 cycles per step), and the 32-step sequence
            /// moves only while both the length and linear counters are non-zero, so the output
            /// holds its last level when stopped.
            /// </summary>
            public void Run(int cycles)
            {
                for (timer -= cycles; timer <= 0; timer += period + 1)
                    if (length > 0 && linear > 0) step = (step + 1) & 31;
            }

            /// <summary>
            /// Steps 0..15 give 15 down to 0 and steps 16..31 give 0 up to 15.
            /// </summary>
            public int Output() => step < 16 ? 15 - step : step - 16;

            public override void Save(BinaryWriter w)
            {
                base.Save(w);
                w.Write(linear); w.Write(linearReload); w.Write(step); w.Write(linearFlag);
            }

            public override void Load(BinaryReader r)
            {
                base.Load(r);
                linear = r.ReadInt32(); linearReload = r.ReadInt32(); step = r.ReadInt32(); linearFlag = r.ReadBoolean();
            }
        }

        /// <summary>
        /// Noise voice: a 15-bit shift register that starts at 1. A register of 0 would never
        /// change, so Reset sets it back to 1.
        /// </summary>
        class Noise : Voice
        {
            public int shift = 1;
            public bool mode;

            public void Run(int cycles)
            {
                for (timer -= cycles; timer <= 0; timer += period)
                {
                    // Feedback is bit 0 XOR bit 6 in mode, or bit 0 XOR bit 1 otherwise; it goes
                    // into bit 14 as the register shifts right.
                    int feedback = (shift ^ (shift >> (mode ? 6 : 1))) & 1;
                    shift = (shift >> 1) | (feedback << 14);
                }
            }

            /// <summary>
            /// Silent when the low bit is set or the length counter is empty.
            /// </summary>
            public int Output() => (length == 0 || (shift & 1) != 0) ? 0 : Volume;

            public override void Save(BinaryWriter w)
            {
                base.Save(w);
                w.Write(shift); w.Write(mode);
            }

            public override void Load(BinaryReader r)
            {
                base.Load(r);
                shift = r.ReadInt32(); mode = r.ReadBoolean();
            }
        }

        readonly Bus bus;
        readonly Pulse pulse1 = new Pulse(0), pulse2 = new Pulse(1);
        readonly Triangle triangle = new Triangle();
        readonly Noise noise = new Noise();

        // DMC
        bool dmcIrqEnabled, dmcLoop, dmcIrq, dmcSilence, dmcBufferEmpty;
        /// <summary>
        /// dmcLevel is the 7-bit output level, 0..127. dmcShift holds the byte being played and
        /// dmcBits the bits left in it, while dmcBuffer holds the next byte fetched from memory.
        /// </summary>
        int dmcRate, dmcTimer, dmcLevel, dmcStart, dmcLength, dmcAddress, dmcRemaining, dmcShift, dmcBits, dmcBuffer;

        // Frame counter, in CPU cycles
        bool fiveStep, frameIrqInhibit, frameIrq;
        /// <summary>
        /// Cycles since the sequencer's last wrap; FrameStep acts only when it equals an entry of
        /// FrameSteps exactly.
        /// </summary>
        int frameCycle;

        /// <summary>
        /// Mirror of frameIrq || dmcIrq, kept current by UpdateIrq so the CPU sees changes.
        /// </summary>
        public bool irq_pending;

        // Output
        readonly int sampleRate;
        /// <summary>
        /// cyclesPerSample and sampleTime are fractional so that non-integer rates keep their
        /// average over many samples.
        /// </summary>
        double clockRate = 1789773, speed = 1, cyclesPerSample, sampleTime;
        float lastIn, lastOut;
        /// <summary>
        /// CPU units (three per cycle) left over from the last Clock call, 0..2.
        /// </summary>
        int unitRest;
        /// <summary>
        /// Hands samples to the reader thread; ringStart and ringCount, guarded by ringLock, mark
        /// the unread part.
        /// </summary>
        readonly float[] ring = new float[8192];
        int ringStart, ringCount;
        readonly object ringLock = new object();
        /// <summary>
        /// Samples collected outside the lock, copied to the ring in batches by Flush so the lock
        /// is taken once per batch.
        /// </summary>
        float[] pending = new float[1024];
        int pendingCount;

        public APU(Bus _bus, int outputRate)
        {
            bus = _bus;
            sampleRate = outputRate;
            UpdateRate();
            Reset();
        }

        /// <summary>
        /// Recomputes the samples-per-cycle ratio; buffered samples keep the old rate.
        /// </summary>
        public void SetClock(double cpuClock)
        {
            clockRate = cpuClock;
            UpdateRate();
        }

        /// <summary>
        /// A zero or negative speed falls back to 1.
        /// </summary>
        public void SetSpeed(float value)
        {
            speed = value > 0 ? value : 1;
            UpdateRate();
        }

        /// <summary>
        /// Faster play packs more CPU cycles into one sample, so the buffer keeps pace with
        /// real time.
        /// </summary>
        void UpdateRate()
        {
            // For example, with an output rate of 48000 and speed 1 this gives 1789773 / 48000 ≈
            // 37.3 CPU cycles per sample, and about 74.6 at speed 2.
            cyclesPerSample = clockRate * speed / sampleRate;
        }

        /// <summary>
        /// Clears the envelope and length state of all four voices, the DMC and the frame
        /// sequencer, then drops buffered audio.
        /// </summary>
        public void Reset()
        {
            foreach (var v in new Voice[] { pulse1, pulse2, triangle, noise })
            {
                v.length = v.volume = v.envDivider = v.envDecay = v.timer = v.period = 0;
                v.enabled = v.halt = v.constant = v.envStart = false;
            }
            // The noise register must be non-zero or the voice stays stuck.
            noise.shift = 1;
            noise.period = NoiseTable[0];
            triangle.step = triangle.linear = 0;
            dmcIrqEnabled = dmcLoop = dmcIrq = false;
            dmcSilence = dmcBufferEmpty = true;
            dmcRate = DmcTable[0];
            dmcTimer = dmcRate;
            dmcLevel = dmcRemaining = dmcShift = dmcBuffer = 0;
            dmcBits = 8;
            fiveStep = frameIrqInhibit = frameIrq = false;
            frameCycle = 0;
            unitRest = 0;
            irq_pending = false;
            ClearBuffer();
        }

        /// <summary>
        /// The ring is cleared under the lock because the reader may be draining it; pending
        /// belongs to the emulation side only.
        /// </summary>
        public void ClearBuffer()
        {
            lock (ringLock)
            {
                ringStart = ringCount = 0;
            }
            pendingCount = 0;
        }

        /// <summary>
        /// Addresses not listed here are ignored, but each call ends with UpdateIrq.
        /// </summary>
        public void Write(ushort address, byte v)
        {
            switch (address)
            {
                case 0x4000: case 0x4001: case 0x4002: case 0x4003:
                    pulse1.Write(address & 3, v); break;
                case 0x4004: case 0x4005: case 0x4006: case 0x4007:
                    pulse2.Write(address & 3, v); break;
                case 0x4008:
                    triangle.halt = (v & 0x80) != 0;
                    triangle.linearReload = v & 0x7F;
                    break;
                case 0x400A: triangle.period = (triangle.period & 0x700) | v; break;
                case 0x400B:
                    triangle.period = (triangle.period & 0xFF) | (v & 7) << 8;
                    triangle.WriteLength(v);
                    triangle.linearFlag = true;
                    break;
                case 0x400C: noise.WriteControl(v); break;
                case 0x400E:
                    noise.mode = (v & 0x80) != 0;
                    noise.period = NoiseTable[v & 0x0F];
                    break;
                case 0x400F: noise.WriteLength(v); break;
                case 0x4010:
                    dmcIrqEnabled = (v & 0x80) != 0;
                    dmcLoop = (v & 0x40) != 0;
                    dmcRate = DmcTable[v & 0x0F];
                    if (!dmcIrqEnabled) dmcIrq = false;
                    break;
                case 0x4011: dmcLevel = v & 0x7F; break;
                // Sample start address: 0xC000 plus 64 bytes per unit, for example v = 0x10 gives
                // 0xC400.
                case 0x4012: dmcStart = 0xC000 | v << 6; break;
                // Sample length in bytes: 16 per unit plus one, for example v = 1 gives 17.
                case 0x4013: dmcLength = (v << 4) | 1; break;
                // Bits 0..3 enable the voices, and disabling one zeroes its length at once. Any
                // write clears the DMC interrupt.
                case 0x4015:
                    SetEnabled(pulse1, (v & 1) != 0);
                    SetEnabled(pulse2, (v & 2) != 0);
                    SetEnabled(triangle, (v & 4) != 0);
                    SetEnabled(noise, (v & 8) != 0);
                    dmcIrq = false;
                    // Bit 4 clear stops the sample; set, it restarts only when no bytes are left,
                    // so a playing sample goes on.
                    if ((v & 0x10) == 0) dmcRemaining = 0;
                    else if (dmcRemaining == 0) RestartDmc();
                    break;
                // Any write restarts the sequence at cycle 0; setting the inhibit bit also clears
                // a pending frame interrupt.
                case 0x4017:
                    fiveStep = (v & 0x80) != 0;
                    frameIrqInhibit = (v & 0x40) != 0;
                    if (frameIrqInhibit) frameIrq = false;
                    frameCycle = 0;
                    // Five-step mode clocks the envelopes, counters and sweeps once at the time of
                    // the write.
                    if (fiveStep)
                    {
                        QuarterFrame();
                        HalfFrame();
                    }
                    break;
            }
            UpdateIrq();
        }

        static void SetEnabled(Voice v, bool on)
        {
            v.enabled = on;
            if (!on) v.length = 0;
        }

        /// <summary>
        /// Bits 0..4 report non-zero counters, bit 6 the frame interrupt and bit 7 the DMC
        /// interrupt.
        /// </summary>
        public byte ReadStatus()
        {
            int data = (pulse1.length > 0 ? 1 : 0) | (pulse2.length > 0 ? 2 : 0) | (triangle.length > 0 ? 4 : 0)
                | (noise.length > 0 ? 8 : 0) | (dmcRemaining > 0 ? 0x10 : 0) | (frameIrq ? 0x40 : 0) | (dmcIrq ? 0x80 : 0);
            // Reading clears only the frame interrupt; the DMC one stays until a write to 0x4010
            // or 0x4015.
            frameIrq = false;
            UpdateIrq();
            return (byte)data;
        }

        /// <summary>
        /// Only a change of the combined flag is reported to the CPU, and only once both the CPU
        /// and the mapper are attached to the bus.
        /// </summary>
        void UpdateIrq()
        {
            bool irq = frameIrq || dmcIrq;
            if (irq != irq_pending)
            {
                irq_pending = irq;
                if (bus.cpu != null && bus.mapper != null) bus.cpu.IrqSync();
            }
        }

        void RestartDmc()
        {
            dmcAddress = dmcStart;
            dmcRemaining = dmcLength;
        }

        void QuarterFrame()
        {
            pulse1.ClockEnvelope();
            pulse2.ClockEnvelope();
            noise.ClockEnvelope();
            triangle.ClockLinear();
        }

        void HalfFrame()
        {
            pulse1.ClockLength(); pulse2.ClockLength(); triangle.ClockLength(); noise.ClockLength();
            pulse1.ClockSweep(); pulse2.ClockSweep();
        }

        /// <summary>
        /// Cycle counts of the sequencer steps. The first four steps serve both modes, and the
        /// fifth is reached only in five-step mode.
        /// </summary>
        static readonly int[] FrameSteps = { 7457, 14913, 22371, 29829, 37281 };

        /// <summary>
        /// First step still ahead of frameCycle. Clock limits each stretch to it so that frameCycle
        /// lands exactly on every step.
        /// </summary>
        int NextFrameStep()
        {
            foreach (int step in FrameSteps)
                if (step > frameCycle) return step;
            return FrameSteps[4];
        }

        /// <summary>
        /// In four-step mode the step at 29829 raises the interrupt unless inhibited and wraps to
        /// 0. Five-step mode skips that step and wraps at 37281 with no interrupt.
        /// </summary>
        void FrameStep()
        {
            switch (frameCycle)
            {
                case 7457: case 22371: QuarterFrame(); break;
                case 14913: QuarterFrame(); HalfFrame(); break;
                case 29829:
                    if (fiveStep) break;
                    QuarterFrame(); HalfFrame();
                    if (!frameIrqInhibit) frameIrq = true;
                    frameCycle = 0;
                    break;
                case 37281: QuarterFrame(); HalfFrame(); frameCycle = 0; break;
            }
        }

        /// <summary>
        /// Each timer expiry plays one bit and, when the buffer is empty and bytes remain, fetches
        /// the next byte through the bus.
        /// </summary>
        void RunDmc(int cycles)
        {
            for (dmcTimer -= cycles; dmcTimer <= 0; dmcTimer += dmcRate)
            {
                if (!dmcSilence)
                {
                    // A 1 bit raises the level by 2 and a 0 bit lowers it by 2, and a step that
                    // would leave 0..127 is skipped.
                    if ((dmcShift & 1) != 0) { if (dmcLevel <= 125) dmcLevel += 2; }
                    else if (dmcLevel >= 2) dmcLevel -= 2;
                    dmcShift >>= 1;
                }
                // After eight bits the buffered byte becomes the shift register; if there was
                // none, the next eight bits are silent.
                if (--dmcBits == 0)
                {
                    dmcBits = 8;
                    dmcSilence = dmcBufferEmpty;
                    dmcShift = dmcBuffer;
                    dmcBufferEmpty = true;
                }
                if (dmcBufferEmpty && dmcRemaining > 0)
                {
                    dmcBuffer = bus.ReadMemory8((ushort)dmcAddress);
                    dmcBufferEmpty = false;
                    // Reading past 0xFFFF wraps to 0x8000.
                    dmcAddress = dmcAddress == 0xFFFF ? 0x8000 : dmcAddress + 1;
                    // At the last byte the sample restarts when looping, or else raises the DMC
                    // interrupt if that is enabled.
                    if (--dmcRemaining == 0)
                    {
                        if (dmcLoop) RestartDmc();
                        else if (dmcIrqEnabled) dmcIrq = true;
                    }
                }
            }
        }

        /// <summary>
        /// units are CPU units, three per CPU cycle. The channels run in stretches that end at
        /// the next sample or frame counter step; one sample is taken at the end of each.
        /// </summary>
        public void Clock(int units)
        {
            // The leftover units carry over, for example 10 units with 2 left over make 12, which
            // is 4 cycles with none left.
            units += unitRest;
            int cycles = units / 3;
            unitRest = units % 3;
            while (cycles > 0)
            {
                // A stretch ends at the next sample point. For example, with 37.3 cycles per
                // sample and 30.0 already gone, it is capped at ceil(7.3) = 8 cycles, and never
                // less than 1.
                int n = Math.Min(cycles, Math.Max(1, (int)Math.Ceiling(cyclesPerSample - sampleTime)));
                // This clip keeps frameCycle from stepping past a sequencer step; without it
                // FrameStep's exact match would miss the step.
                n = Math.Min(n, NextFrameStep() - frameCycle);
                pulse1.Run(n);
                pulse2.Run(n);
                triangle.Run(n);
                noise.Run(n);
                RunDmc(n);
                frameCycle += n;
                FrameStep();
                cycles -= n;
                sampleTime += n;
                if (sampleTime >= cyclesPerSample)
                {
                    sampleTime -= cyclesPerSample;
                    // The sums index the two mixer tables, whose sizes match the largest possible
                    // sums.
                    float x = PulseMix[pulse1.Output() + pulse2.Output()] + TndMix[3 * triangle.Output() + 2 * noise.Output() + dmcLevel];
                    // High-pass removes the DC offset of the mixer.
                    lastOut = x - lastIn + 0.995f * lastOut;
                    lastIn = x;
                    // A full pending array is flushed before the next sample goes in.
                    if (pendingCount == pending.Length) Flush();
                    pending[pendingCount++] = lastOut;
                }
            }
            UpdateIrq();
            Flush();
        }

        void Flush()
        {
            lock (ringLock)
            {
                // Samples beyond the ring's 8192 free slots are dropped, and pending is emptied in
                // either case.
                for (int i = 0; i < pendingCount && ringCount < ring.Length; i++, ringCount++)
                    ring[(ringStart + ringCount) % ring.Length] = pending[i];
            }
            pendingCount = 0;
        }

        /// <summary>
        /// Called from the audio thread. Returns the count of floats written.
        /// </summary>
        public int ReadAudioData(float[] data, bool stereo)
        {
            // Holds the lock for the whole copy so Flush cannot write while the read position
            // moves.
            lock (ringLock)
            {
                int step = stereo ? 2 : 1;
                // For example, with a 1024-float stereo array and 300 samples in the ring, 300
                // samples are written as 600 floats and 600 is returned. Entries past that count
                // are left as they were.
                int n = Math.Min(ringCount, data.Length / step);
                for (int i = 0; i < n; i++)
                {
                    float s = ring[(ringStart + i) % ring.Length];
                    data[i * step] = s;
                    if (stereo) data[i * step + 1] = s;
                }
                ringStart = (ringStart + n) % ring.Length;
                ringCount -= n;
                return n * step;
            }
        }

        /// <summary>
        /// LoadState reads these fields in the same order, so the two must change together.
        /// </summary>
        public void SaveState(BinaryWriter w)
        {
            pulse1.Save(w); pulse2.Save(w); triangle.Save(w); noise.Save(w);
            w.Write(dmcIrqEnabled); w.Write(dmcLoop); w.Write(dmcIrq); w.Write(dmcSilence); w.Write(dmcBufferEmpty);
            w.Write(dmcRate); w.Write(dmcTimer); w.Write(dmcLevel); w.Write(dmcStart); w.Write(dmcLength);
            w.Write(dmcAddress); w.Write(dmcRemaining); w.Write(dmcShift); w.Write(dmcBits); w.Write(dmcBuffer);
            w.Write(fiveStep); w.Write(frameIrqInhibit); w.Write(frameIrq);
            w.Write(frameCycle); w.Write(unitRest); w.Write(irq_pending);
        }

        public void LoadState(BinaryReader r)
        {
            pulse1.Load(r); pulse2.Load(r); triangle.Load(r); noise.Load(r);
            dmcIrqEnabled = r.ReadBoolean(); dmcLoop = r.ReadBoolean(); dmcIrq = r.ReadBoolean(); dmcSilence = r.ReadBoolean(); dmcBufferEmpty = r.ReadBoolean();
            dmcRate = r.ReadInt32(); dmcTimer = r.ReadInt32(); dmcLevel = r.ReadInt32(); dmcStart = r.ReadInt32(); dmcLength = r.ReadInt32();
            dmcAddress = r.ReadInt32(); dmcRemaining = r.ReadInt32(); dmcShift = r.ReadInt32(); dmcBits = r.ReadInt32(); dmcBuffer = r.ReadInt32();
            fiveStep = r.ReadBoolean(); frameIrqInhibit = r.ReadBoolean(); frameIrq = r.ReadBoolean();
            frameCycle = r.ReadInt32(); unitRest = r.ReadInt32(); irq_pending = r.ReadBoolean();
            // Audio buffered before the load does not belong to the loaded state, so it is
            // dropped.
            ClearBuffer();
        }
    }
}
