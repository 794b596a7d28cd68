/*
 * Emulates a 6502-style processor. Registers and flags live in fields. Each opcode handler reads
 * its operand through an addressing helper, updates registers, flags and memory through the bus,
 * and adds its cost to a running cycle counter. Handlers branch on currentOpcode, so whatever
 * dispatches them must store the fetched opcode there first: RunIns dispatches one instruction
 * through a delegate table, and RunScanline runs an inline switch until the counter reaches a
 * cumulative per-scanline target. The scratch fields arg, arg1 and value carry addresses and
 * operands from the read step of an instruction to its write-back step. Reset, interrupt entry and
 * a binary save and load of the register state complete the class.
 */
using System;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;
using Option = Unity.IL2CPP.CompilerServices.Option;
using Unity.Collections.LowLevel.Unsafe;
using System.Runtime.CompilerServices;
using System.IO;

namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// These IL2CPP options drop the generated null and array-bounds checks for this class. The
    /// stack helpers rely on their own masking to stay in range: 0x100 OR an 8-bit sp always gives
    /// an index from 0x100 to 0x1FF.
    /// </summary>
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public class Cpu
    {
        /// <summary>
        /// Static handle that the constructor points at the instance being built, so it refers to
        /// the most recently constructed Cpu.
        /// </summary>
        public static Cpu Ins;
        public byte aReg, xReg, yReg;//General Purpose 6502 8bit registers
        public byte sp;//6502 8 bit stack pointer

        public ushort pc;//6502 16 bit program counter

        public bool cFlag, zFlag, iFlag, dFlag, bFlag, oFlag, sFlag;//6502 CPU Flags

        /// <summary>
        /// arg1 holds a zero-page address or a branch offset, and arg holds a 16-bit absolute
        /// address. They keep their values after the read so the write-back half of ASL, DEC, INC,
        /// LSR, ROL and ROR reaches the same location. IndirectX and IndirectXWrite leave arg1
        /// advanced by X.
        /// </summary>
        public byte arg1, arg2;//temporary 8 bit vars
        public ushort arg;//temporary 16 bit var
        /// <summary>
        /// Holds the old bit 7 during ROL, because the carry it replaces has to be shifted into bit
        /// 0 first.
        /// </summary>
        bool bitholder;//used for rotate functions

        /// <summary>
        /// Set only by IrqSync, cleared by Reset, and restored by LoadState. PollIRQ reads it but
        /// never clears it, so a request stays pending until IrqSync recomputes it.
        /// </summary>
        public bool irqRequest;//pending irq request
        public void IrqSync()
        {
            irqRequest = bus.apu.irq_pending | bus.mapper.irq_pending;
            PollIRQ();
        }
        Bus bus;
        Core core;
        Memory mem;

        /// <summary>
        /// Running total of cost units, zeroed only by Reset and overwritten by LoadState. Handlers
        /// add three units per 6502 cycle listed in the table comment further down: an immediate
        /// ADC, a two-cycle instruction, adds 6, and BRK, a seven-cycle instruction, adds 21.
        /// </summary>
        public long cycle;
        /// <summary>
        /// Cumulative target that RunScanline runs the counter up to. Because it is never reset
        /// between scanlines, the overshoot from one scanline shortens the next one instead of
        /// being lost.
        /// </summary>
        public long refCycle;
        /// <summary>
        /// The most recently fetched opcode byte. Multi-mode handlers switch on it twice, once to
        /// pick the addressing mode and cost and once to pick where to write back, so it must not
        /// change while a handler runs.
        /// </summary>
        public byte currentOpcode;
        /// <summary>
        /// Operand byte shared by the handlers. It holds the fetched operand, or, in
        /// read-modify-write instructions, the byte being shifted, rotated or stepped before
        /// write-back. After CMP, CPX and CPY it holds the difference, and after SBC it holds the
        /// inverted operand.
        /// </summary>
        byte value = 0xFF;

        /// <summary>
        /// 256 delegates indexed by opcode byte and used by RunIns. InitOpcodeTable fills every
        /// slot, so no entry is null.
        /// </summary>
        System.Action[] opcodes;
        /// <summary>
        /// Takes the bus and memory from the core and builds the opcode table. pc starts at 0; it
        /// is loaded from the reset vector only when Reset is called.
        /// </summary>
        public Cpu(Core _core)
        {
            Ins = this;
            core = _core;
            bus = core.bus;
            mem = bus.mem;
            InitOpcodeTable();

            pc = 0;
        }
        public void Reset()
        {
            cFlag = zFlag = bFlag = oFlag = sFlag = false;//6502 flags
            iFlag = true;
            dFlag = false;

            aReg = 0; xReg = 0; yReg = 0; sp = 0xFD;//Apparently almost every game expects this stack pointer value, stack pointer initial value
            // The reset vector is read little-endian from 0xFFFC–0xFFFD, so execution begins
            // wherever the cartridge points it.
            pc = bus.ReadMemory16(0xFFFC);
            cycle = refCycle = 0;
            arg = arg1 = arg2 = 0;
            value = 0xFF;
            bitholder = false;
            irqRequest = false;
        }

        /// <summary>
        /// Returns the byte at pc and moves pc past it. pc is a ushort, so fetching at 0xFFFF wraps
        /// it to 0x0000.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte FetchByte()
        {
            return bus.ReadMemory8(pc++);
        }

        /// <summary>
        /// C# evaluates the operands of | from left to right, so the first fetch is the low byte
        /// and the second, shifted left by 8, is the high byte: bytes 0x34 then 0x12 give 0x1234,
        /// and pc advances by two.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort FetchWord()
        {
            return (ushort)(FetchByte() | FetchByte() << 8);
        }

        /// <summary>
        /// arg1 must already hold the address. Being a byte, it can only reach 0x00 to 0xFF.
        /// </summary>
        public byte ZeroPage()//read from zero page to pc+1 -> actual memory
        {
            return bus.ReadMemory8(arg1);
        }

        /// <summary>
        /// The sum is masked to 8 bits, so indexing wraps inside page zero: arg1 0xF0 plus X 0x20
        /// reads 0x10, not 0x110.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ZeroPageX()
        {
            return bus.ReadMemory8((ushort)(0xff & (arg1 + xReg)));
        }

        /// <summary>
        /// Same 8-bit wrap with Y. In this class it is used only by LDX 0xB6.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ZeroPageY()
        {
            return bus.ReadMemory8((ushort)(0xff & (arg1 + yReg)));
        }

        /// <summary>
        /// Reads the address that FetchWord left in arg; there is no index and no page penalty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte Absolute()
        {
            return bus.ReadMemory8(arg);
        }

        /// <summary>
        /// With check_page set, three units (one cycle) are added when the indexed address lands in
        /// a different 256-byte page from the base, which shows as an XOR above 0xFF: 0x20F0 plus X
        /// 0x20 gives 0x2110, and 0x20F0 XOR 0x2110 is 0x01E0. The ushort cast wraps the sum at
        /// 0xFFFF. Read-modify-write callers pass false because their cost is fixed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte AbsoluteX(bool check_page)
        {
            var res = (ushort)(arg + xReg);
            if (check_page && (arg ^ res) > 0xFF)
                cycle += 3;
            return bus.ReadMemory8(res);
        }

        /// <summary>
        /// Same page-cross rule as AbsoluteX, using Y. Loads, compares and arithmetic pass true;
        /// TOP does not use this helper.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte AbsoluteY(bool check_page)
        {
            var res = (ushort)(arg + yReg);
            if (check_page && (arg ^ res) > 0xFF)
                cycle += 3;
            return bus.ReadMemory8(res);
        }

        /// <summary>
        /// Adds X to the zero-page pointer in arg1 with byte wraparound and keeps the result in
        /// arg1. It then reads a little-endian pointer from that address and returns the byte the
        /// pointer names. The pointer's high byte also wraps inside page zero: with arg1 at 0xFF
        /// after indexing, the low byte comes from 0xFF and the high byte from 0x00.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte IndirectX()
        {
            arg1 += xReg;
            return bus.ReadMemory8((ushort)(bus.ReadMemory8(arg1) | (bus.ReadMemory8((ushort)((arg1 + 1) & 0xff))) << 8));
        }

        /// <summary>
        /// Reads a 16-bit pointer from zero page at arg1, with its high byte taken from
        /// (arg1+1)&amp;0xFF, then adds Y and reads the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte IndirectY(bool check_page)
        {
            var addr = (ushort)(bus.ReadMemory8(arg1) | (bus.ReadMemory8((ushort)((arg1 + 1) & 0xff))) << 8);
            var target = (ushort)(addr + yReg);
            // Only bit 8 is tested. Adding at most 0xFF either leaves the high byte alone or
            // increments it, and any increment flips bit 8, so the bit differs exactly when a page
            // is crossed: 0x20F0 plus 0x20 gives 0x2110 and sets it.
            if (check_page && (((addr ^ target) & 0x100) > 0))
                cycle += 3;
            return bus.ReadMemory8(target);
        }

        /// <summary>
        /// Writes through the bus to the zero-page address in arg1. It returns whatever
        /// bus.WriteMemory8 returns, and no caller here uses that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ZeroPageWrite(byte data)    //write byte to zero page using next pc to write to that mem address
        {
            return bus.WriteMemory8(arg1, data);

        }

        /// <summary>
        /// Uses the same 8-bit wrap of arg1+X as ZeroPageX, so read-modify-write instructions write
        /// back to the exact address they read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ZeroPageXWrite(byte data)
        {
            return bus.WriteMemory8((ushort)(0xff & (arg1 + xReg)), data);
        }

        /// <summary>
        /// Used by STX 0x96; it wraps arg1+Y inside page zero like ZeroPageY.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte ZeroPageYWrite(byte data)
        {
            return bus.WriteMemory8((ushort)(0xff & (arg1 + yReg)), data);
        }

        /// <summary>
        /// Writes to the absolute address that FetchWord left in arg.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte AbsoluteWrite(byte data)
        {
            return bus.WriteMemory8(arg, data);
        }

        /// <summary>
        /// Writes never add a page-cross penalty here. Callers charge a fixed cost instead: STA
        /// 0x9D adds 15, against 12 for a plain absolute store.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte AbsoluteXWrite(byte data)
        {
            return bus.WriteMemory8((ushort)(arg + xReg), data);
        }

        /// <summary>
        /// Indexed by Y; it is used only by STA 0x99, which charges a fixed 15.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte AbsoluteYWrite(byte data)
        {
            return bus.WriteMemory8((ushort)(arg + yReg), data);
        }

        /// <summary>
        /// Mirrors IndirectX, including advancing arg1 by X with byte wraparound, but writes data
        /// through the pointer instead of reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte IndirectXWrite(byte data)
        {
            arg1 += xReg;
            return bus.WriteMemory8((ushort)(bus.ReadMemory8(arg1) | (bus.ReadMemory8((ushort)((arg1 + 1) & 0xff))) << 8), data);
        }

        /// <summary>
        /// The pointer is read the same way as in IndirectY. Adding Y wraps the target at 0xFFFF
        /// through the ushort cast, and no page penalty applies because STA 0x91 charges a fixed
        /// 18.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte IndirectYWrite(byte data)
        {
            ushort addr = (ushort)(bus.ReadMemory8(arg1) | (bus.ReadMemory8((ushort)((arg1 + 1) & 0xff))) << 8);
            return bus.WriteMemory8((ushort)(addr + yReg), data);
        }

        /// <summary>
        /// The stack is page one of scratchRam. The byte is stored first and sp then decrements,
        /// wrapping from 0x00 to 0xFF, so sp always names the next free slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Push8(byte data)
        {
            mem.scratchRam[0x100 | sp--] = data;
        }
        /// <summary>
        /// Pushes the high byte first and then the low byte, so the low byte sits at the lower
        /// address and Pull16 reads it first. With sp at 0xFD, pushing 0x8002 stores 0x80 at 0x1FD
        /// and 0x02 at 0x1FC, leaving sp at 0xFB.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Push16(ushort data)
        {
            mem.scratchRam[0x100 | sp--] = (byte)(data >> 8);
            mem.scratchRam[0x100 | sp--] = (byte)data;
        }
        /// <summary>
        /// Packs the flags as N V 1 B D I Z C from bit 7 down to bit 0, with bit 5 always set.
        /// Callers choose bit 4 by setting bFlag beforehand: BRK and PHP set it, NMIHandler and IRQ
        /// clear it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PushStatus() // Only done by BRK or interrupts/irqs
        {
            byte flags = 0;
            flags |= (byte)(Convert.ToByte(sFlag) << 7);//If value 1 then sFlag 
            flags |= (byte)(Convert.ToByte(oFlag) << 6);//p Sets Overflow Flag
            flags |= (1 << 5); //unused bit
            flags |= (byte)(Convert.ToByte(bFlag) << 4);//B Break Command
            flags |= (byte)(Convert.ToByte(dFlag) << 3);//D Decimal Mode
            flags |= (byte)(Convert.ToByte(iFlag) << 2);//I irqRequest 0 Enables Interrupt, 1 disables interrupt
            flags |= (byte)(Convert.ToByte(zFlag) << 1);//Z zero 1 means last result was 0
            flags |= (Convert.ToByte(cFlag));//C Carry Flag
            bus.mem.scratchRam[0x100 | sp--] = flags;
        }
        /// <summary>
        /// Increments sp before reading, the inverse of Push8's post-decrement, so a push followed
        /// by a pull leaves sp unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte Pull8()
        {
            return mem.scratchRam[0x100 | ++sp];
        }
        /// <summary>
        /// The two pre-increments run from left to right, so the low byte comes from the lower
        /// address and the high byte from the slot above it, matching Push16's order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort Pull16()
        {
            return (ushort)(mem.scratchRam[0x100 | ++sp] | mem.scratchRam[0x100 | ++sp] << 8);
        }
        /// <summary>
        /// Restores N, V, D, I, Z and C from the pulled byte. Bits 4 and 5 are ignored, so bFlag
        /// keeps whatever value it had before.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PullStatus()// Only used by RTI
        {
            byte flags = mem.scratchRam[0x100 | ++sp];
            sFlag = Convert.ToBoolean(flags >> 7);
            oFlag = Convert.ToBoolean(flags >> 6 & 1);
            dFlag = Convert.ToBoolean(flags >> 3 & 1);
            iFlag = Convert.ToBoolean(flags >> 2 & 1);
            zFlag = Convert.ToBoolean(flags >> 1 & 1);
            cFlag = Convert.ToBoolean(flags >> 0 & 1);
        }
        /*
        A - Accumulator, as in ADC, ROL A, LSR A etc.
        X - X Register
        Y - Y Register
        M - Memory
        R - Either

        Other tidbits, inspired by NESDev

        1-byte / 2-cycle instruction
        2-byte / 3-cycle instruction
        3-byte / 4-cycle instruction
        7-cycle instruction (BRK)
        */

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeADC()
        {
            // The first switch fetches the operand for each addressing mode and charges its base
            // cost. The indexed and indirect-indexed forms may add three more units for a page
            // cross. The same shape, with different costs and modes, recurs in the other ALU
            // handlers below.
            switch (currentOpcode)
            {
                case 0x69:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0x65:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0x75:
                    cycle += 12L;
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0x6D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0x7D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteX(true);
                    break;
                case 0x79:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteY(true);
                    break;
                case 0x61:
                    cycle += 18L;
                    arg1 = FetchByte();
                    value = IndirectX();
                    break;
                case 0x71:
                    cycle += 15L;
                    arg1 = FetchByte();
                    value = IndirectY(true);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    break;
            }
            // dFlag is not consulted, so the add is always binary.
            long res = aReg + (long)value + Convert.ToByte(cFlag);//wider than a byte to keep the carry bit
            // Overflow is set when both inputs share a sign that the result lacks. For 0x50 + 0x50
            // with C clear, res is 0xA0; (0x50^0xA0)&(0x50^0xA0)&0x80 is nonzero, so V=1, and the
            // result gives C=0 and N=1.
            this.oFlag = (((aReg ^ res) & (value ^ res) & 0x80) != 0);//Overflow Check true/false
            this.aReg = (byte)res;
            // The carry is read from the long sum, not from aReg: 0xFF + 0x01 gives res 0x100, so
            // A becomes 0x00 with C=1 and Z=1.
            this.cFlag = (res > 0xff);//Carry Overflow
            this.zFlag = (this.aReg == 0);//Zero check
            this.sFlag = ((this.aReg & 0x80) == 0x80);// Sign Check
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeAND()
        {
            // 0x31 passes false to IndirectY, so AND through (zp),Y never takes the page penalty,
            // unlike ADC's 0x71.
            switch (currentOpcode)
            {
                case 0x29:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0x25:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0x35:
                    cycle += 12L;
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0x2D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0x3D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteX(true);
                    break;
                case 0x39:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteY(true);
                    break;
                case 0x21:
                    cycle += 18L;
                    arg1 = FetchByte();
                    value = IndirectX();
                    break;
                case 0x31:
                    cycle += 15L;
                    arg1 = FetchByte();
                    value = IndirectY(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken AND");
                    break;
            }
            // Only Z and N follow the result; carry and overflow keep their previous values.
            aReg &= value;
            this.zFlag = (this.aReg == 0);
            this.sFlag = ((this.aReg & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeASL()
        {
            // Read-modify-write in two passes over currentOpcode. The first pass loads value from
            // A or memory and leaves arg1 or arg set; the second pass writes back to the same
            // place and charges the whole cost.
            switch (currentOpcode)
            {
                case 0x0A:
                    value = aReg;
                    break;
                case 0x06:
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0x16:
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0x0E:
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0x1E:
                    arg = FetchWord();
                    value = AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ASL");
                    break;
            }
            // Bit 7 moves into carry before the shift discards it: 0x81 becomes 0x02 with C=1, Z=0
            // and N=0.
            this.cFlag = ((value & 0x80) == 0x80);
            value <<= 1;
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            switch (currentOpcode)
            {
                case 0x0A:
                    this.aReg = value;
                    cycle += 6L;
                    break;
                case 0x06:
                    this.ZeroPageWrite(value);
                    cycle += 15L;
                    break;
                case 0x16:
                    this.ZeroPageXWrite(value);
                    cycle += 18L;
                    break;
                case 0x0E:
                    this.AbsoluteWrite(value);
                    cycle += 18L;
                    break;
                case 0x1E:
                    this.AbsoluteXWrite(value);
                    cycle += 21L;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ASL");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBCC()
        {
            // The offset fetch leaves pc at the next instruction, which is the base for the signed
            // offset. Not taken costs 6. Taken adds 3, plus 3 more when the target is on another
            // page: pc 0x80F0 with offset 0x20 lands on 0x8110, XOR 0x01E0, for 12 in all.
            arg1 = FetchByte(); // fetch next path in branch (2-byte instr)

            if (!cFlag)//No carry (jump over rest of code if this occurs to "branch over"), BCC = cFlag false
            {
                // The sbyte cast makes 0x80–0xFF count backwards: offset 0xFE moves pc back two
                // bytes, onto the branch's own opcode, which forms a tight loop.
                var pc_next = pc + (sbyte)arg1;//pc + (-or+)(-128 to 128 as 8 bit)
                if ((pc ^ pc_next) > 0xff)
                    this.cycle += 3;
                pc = (ushort)pc_next;//2nd byte in data path
                this.cycle += 3;
            }
            cycle += 6;//1-byte instruction, or skip added for page wrap
            return;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBCS()
        {
            // Same offset and cost rule as BCC, taken when carry is set.
            this.arg1 = this.FetchByte(); // fetch next path in branch
            if (this.cFlag)//Carry, BCS = cFlag true
            {
                var pc_next = this.pc + (sbyte)arg1;
                if ((this.pc ^ pc_next) > 0xff)
                    this.cycle += 3;
                this.pc = (ushort)pc_next;
                this.cycle += 3;
            }
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBEQ()
        {
            // Taken when Z is set. The cost rule is the same as BCC: 6 units, plus 3 if taken and
            // another 3 on a page cross.
            arg1 = FetchByte();
            if (zFlag)
            {
                var pc_next = pc + (sbyte)arg1;
                if ((pc ^ pc_next) > 0xff)
                    cycle += 3;
                pc = (ushort)pc_next;
                cycle += 3;
            }
            cycle += 6;
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBIT()
        {
            // Tests memory against A without changing A. Z comes from A AND M, while N and V copy
            // bits 7 and 6 of the memory byte itself: A 0x01 against M 0xC0 gives Z=1, N=1 and
            // V=1.
            switch (currentOpcode)
            {
                case 0x24:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0x2C:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken BIT");
                    break;
            }
            zFlag = (aReg & value) == 0;
            sFlag = (value & 0x80) == 0x80;
            oFlag = (value & 0x40) == 0x40;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBMI()
        {
            // Taken when N is set, with the usual branch cost and page-cross rule.
            arg1 = FetchByte();
            if (sFlag)//Sign flag, BMI = true
            {
                var pc_next = pc + (sbyte)arg1;
                if ((pc ^ pc_next) > 0xff)
                    cycle += 3;
                pc = (ushort)pc_next;
                cycle += 3;
            }
            cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBNE()
        {
            // Taken when Z is clear; a compare of unequal values therefore branches here.
            arg1 = FetchByte();
            if (!zFlag)//zFlag is opposite of BEQ so ! added
            {
                var pc_next = pc + (sbyte)arg1;
                if ((pc ^ pc_next) > 0xff)
                    cycle += 3;
                pc = (ushort)(pc_next);
                cycle += 3;
            }
            cycle += 6;
            return;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBPL()
        {
            // Taken when N is clear.
            arg1 = FetchByte();
            if (!sFlag)//!sFlag simply opposite of BMI
            {
                var pc_next = pc + (sbyte)arg1;
                if ((pc ^ pc_next) > 0xff)
                    cycle += 3;
                pc = (ushort)pc_next;
                cycle += 3;
            }
            cycle += 6;
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBRK()
        {
            Push16((ushort)(pc + 1));
            bFlag = true;
            PushStatus();
            iFlag = true;
            pc = bus.ReadMemory16(0xfffe);
            cycle += 21;
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBVC()
        {
            // Taken when V is clear, with the usual branch cost rule.
            this.arg1 = this.FetchByte(); // fetch next path in branch
            if (!this.oFlag)//Overflow CLEAR, BVC = off
            {
                var pc_next = this.pc + (sbyte)arg1;
                if ((this.pc ^ pc_next) > 0xff)
                    this.cycle += 3;
                this.pc = (ushort)pc_next;
                this.cycle += 3;
            }
            this.cycle += 6;
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeBVS()
        {
            // Taken when V is set, with the usual branch cost rule.
            this.arg1 = this.FetchByte(); // fetch next path in branch
            if (this.oFlag)//Overflow SET, BVS = on
            {
                var pc_next = this.pc + (sbyte)arg1;
                if ((this.pc ^ pc_next) > 0xff)
                    this.cycle += 3;
                this.pc = (ushort)pc_next;
                this.cycle += 3;
            }
            this.cycle += 6;
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCLC()
        {
            cFlag = false;//resets carryflag to false
            this.cycle += 6L;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCLD()
        {
            // D is only a stored bit here: ADC and SBC never read it.
            dFlag = false;
            this.cycle += 6L;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCLI()
        {
            iFlag = false;

            cycle += 6L;
            PollIRQ();
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCLV()
        {
            oFlag = false;

            cycle += 6L;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCMP()
        {
            // Compares A with the operand the way a subtraction would, without storing the
            // difference in A.
            switch (currentOpcode)
            {
                case 0xC9:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0xC5:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xD5:
                    cycle += 12L;
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0xCD:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0xDD:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteX(true);
                    break;
                case 0xD9:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteY(true);
                    break;
                case 0xC1:
                    cycle += 18L;
                    arg1 = FetchByte();
                    value = IndirectX();
                    break;
                case 0xD1:
                    cycle += 15L;
                    arg1 = FetchByte();
                    value = IndirectY(true);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken CMP");
                    break;
            }
            // Carry means A is at least the operand as unsigned, that is, no borrow. Z and N come
            // from the 8-bit difference: A 0x10 against 0x20 gives C=0, difference 0xF0, Z=0 and
            // N=1.
            this.cFlag = (aReg >= value);
            value = (byte)(aReg - value);
            this.zFlag = value == 0;
            this.sFlag = ((value & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCPX()
        {
            // Same comparison rule as CMP, against X, with immediate, zero-page and absolute modes
            // only.
            switch (currentOpcode)
            {
                case 0xE0:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0xE4:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xEC:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken CPX");
                    break;
            }
            this.cFlag = xReg >= value;
            value = (byte)(xReg - value);
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeCPY()
        {
            // Same comparison rule as CMP, against Y, with immediate, zero-page and absolute modes
            // only.
            switch (currentOpcode)
            {
                case 0xC0:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0xC4:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xCC:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken CPY");
                    break;
            }
            cFlag = yReg >= value;
            value = (byte)(yReg - value);
            zFlag = value == 0;
            sFlag = ((value & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeDEC()
        {
            // Read-modify-write in two passes like ASL. The decrement is done on the byte in
            // value, and carry is left untouched.
            switch (currentOpcode)
            {
                case 0xC6:
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xD6:
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0xCE:
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0xDE:
                    arg = FetchWord();
                    value = AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken DEC");
                    break;
            }
            // Byte arithmetic wraps, so 0x00 becomes 0xFF with Z=0 and N=1, and 0x01 becomes 0x00
            // with Z=1.
            value--;
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            switch (currentOpcode)
            {
                case 0xC6:
                    this.ZeroPageWrite(value);
                    cycle += 15;
                    break;
                case 0xD6:
                    this.ZeroPageXWrite(value);
                    cycle += 18;
                    break;
                case 0xCE:
                    this.AbsoluteWrite(value);
                    cycle += 18;
                    break;
                case 0xDE:
                    this.AbsoluteXWrite(value);
                    cycle += 21;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken DEC");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeDEX()
        {
            // X wraps from 0x00 to 0xFF, which sets N; carry is left untouched.
            this.xReg--;
            this.zFlag = (this.xReg == 0);
            this.sFlag = ((this.xReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeDEY()
        {
            // Y wraps from 0x00 to 0xFF the same way DEX wraps X.
            yReg--;
            this.zFlag = (this.yReg == 0);
            this.sFlag = ((this.yReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeEOR()
        {
            // The costs and page-penalty choices match ADC mode for mode.
            switch (currentOpcode)
            {
                case 0x49:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0x45:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0x55:
                    cycle += 12L;
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0x4D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0x5D:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteX(true);
                    break;
                case 0x59:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteY(true);
                    break;
                case 0x41:
                    cycle += 18L;
                    arg1 = FetchByte();
                    value = IndirectX();
                    break;
                case 0x51:
                    cycle += 15L;
                    arg1 = FetchByte();
                    value = IndirectY(true);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken EOR");
                    break;
            }
            // XOR with 0xFF complements A, which is how programs negate without a dedicated
            // instruction; XOR with A's own value gives 0 and sets Z.
            this.aReg ^= value;
            this.zFlag = (this.aReg == 0);
            this.sFlag = ((this.aReg & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeINC()
        {
            // Read-modify-write like DEC, in the other direction: 0xFF wraps to 0x00 with Z=1 and
            // N=0.
            switch (currentOpcode)
            {
                case 0xE6:
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xF6:
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0xEE:
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0xFE:
                    arg = FetchWord();
                    value = AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken INC");
                    break;
            }
            value++;
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            switch (currentOpcode)
            {
                case 0xE6:
                    this.ZeroPageWrite(value);
                    cycle += 15;
                    break;
                case 0xF6:
                    this.ZeroPageXWrite(value);
                    cycle += 18;
                    break;
                case 0xEE:
                    this.AbsoluteWrite(value);
                    cycle += 18;
                    break;
                case 0xFE:
                    this.AbsoluteXWrite(value);
                    cycle += 21;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken INC");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeINX()
        {
            // X wraps from 0xFF to 0x00 and sets Z; carry is not affected.
            this.xReg++;
            this.zFlag = (this.xReg == 0);
            this.sFlag = ((this.xReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeINY()
        {
            // Y wraps from 0xFF to 0x00 and sets Z.
            yReg++;
            this.zFlag = (this.yReg == 0);
            this.sFlag = ((this.yReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeJMP()
        {
            // The operand is read straight from pc with ReadMemory16 instead of FetchWord, because
            // pc is replaced anyway.
            switch (currentOpcode)
            {
                case 0x4C:
                    pc = bus.ReadMemory16(pc);
                    cycle += 9;
                    break;
                case 0x6C:
                    // pc now holds the pointer address, and the target is read from it one byte at
                    // a time.
                    pc = bus.ReadMemory16(pc);
                    arg1 = bus.ReadMemory8(pc);
                    // The high byte keeps the pointer's page and increments only the low byte with
                    // wrap, so a pointer at 0x12FF takes its low byte from 0x12FF and its high
                    // byte from 0x1200, not 0x1300.
                    arg2 = bus.ReadMemory8((ushort)(pc & 0xff00 | (pc + 1) & 0x00ff));
                    pc = (ushort)(arg1 | arg2 << 8);
                    cycle += 15;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken JMP");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeJSR()
        {
            // pc points at the first operand byte here, so pc+1 is the address of the
            // instruction's last byte; RTS pulls that and adds one. A JSR at 0x8000 pushes 0x8002,
            // and RTS resumes at 0x8003. The push must come before FetchWord, which replaces pc.
            Push16((ushort)(pc + 1));
            pc = FetchWord();
            cycle += 18;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeLDA()
        {
            // Loads A straight from each addressing helper. Afterwards only Z and N change, both
            // taken from the loaded byte.
            switch (currentOpcode)
            {
                case 0xA9:
                    aReg = FetchByte();
                    cycle += 6L;
                    break;
                case 0xA5:
                    arg1 = FetchByte();
                    aReg = ZeroPage();
                    cycle += 9L;
                    break;
                case 0xB5:
                    arg1 = FetchByte();
                    aReg = ZeroPageX();
                    cycle += 12L;
                    break;
                case 0xAD:
                    arg = FetchWord();
                    aReg = Absolute();
                    cycle += 12L;
                    break;
                case 0xBD:
                    arg = FetchWord();
                    aReg = AbsoluteX(true);
                    cycle += 12L;
                    break;
                case 0xB9:
                    arg = FetchWord();
                    aReg = AbsoluteY(true);
                    cycle += 12L;
                    break;
                case 0xA1:
                    arg1 = FetchByte();
                    aReg = IndirectX();
                    cycle += 18L;
                    break;
                case 0xB1:
                    arg1 = FetchByte();
                    aReg = IndirectY(true);
                    cycle += 15L;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken LDA");
                    break;
            }
            zFlag = (this.aReg == 0);
            sFlag = ((this.aReg & 0x80) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeLDX()
        {
            // The zero-page indexed form 0xB6 uses Y rather than X, and the absolute indexed form
            // 0xBE uses AbsoluteY, because X is the register being loaded.
            switch (currentOpcode)
            {
                case 0xA2:
                    this.xReg = this.FetchByte();
                    this.cycle += 6;
                    break;
                case 0xA6:
                    this.arg1 = this.FetchByte();
                    this.xReg = this.ZeroPage();
                    this.cycle += 9;
                    break;
                case 0xB6:
                    this.arg1 = this.FetchByte();
                    this.xReg = this.ZeroPageY();
                    this.cycle += 12;
                    break;
                case 0xAE:
                    this.arg = this.FetchWord();
                    this.xReg = this.Absolute();
                    this.cycle += 12;
                    break;
                case 0xBE:
                    this.arg = this.FetchWord();
                    this.xReg = this.AbsoluteY(true);
                    this.cycle += 12;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken LDX");
                    break;

            }
            this.zFlag = (this.xReg == 0);
            this.sFlag = ((this.xReg & 0x80) == 0x80);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeLDY()
        {
            // The indexed forms use X: ZeroPageX for 0xB4 and AbsoluteX with page check for 0xBC.
            switch (currentOpcode)
            {
                case 0xA0:
                    yReg = this.FetchByte();
                    this.cycle += 6;
                    break;
                case 0xA4:
                    this.arg1 = this.FetchByte();
                    yReg = this.ZeroPage();
                    this.cycle += 9;
                    break;
                case 0xB4:
                    this.arg1 = this.FetchByte();
                    yReg = this.ZeroPageX();
                    this.cycle += 12;
                    break;
                case 0xAC:
                    this.arg = this.FetchWord();
                    yReg = this.Absolute();
                    this.cycle += 12;
                    break;
                case 0xBC:
                    this.arg = this.FetchWord();
                    yReg = this.AbsoluteX(true);
                    this.cycle += 12;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken LDY");
                    break;
            }
            this.zFlag = (this.yReg == 0);
            this.sFlag = ((this.yReg & 0x80) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeLSR()
        {
            // Read-modify-write in two passes like ASL, shifting right instead of left.
            switch (currentOpcode)
            {
                case 0x4A:
                    value = this.aReg;
                    break;
                case 0x46:
                    arg1 = this.FetchByte();
                    value = this.ZeroPage();
                    break;
                case 0x56:
                    arg1 = this.FetchByte();
                    value = this.ZeroPageX();
                    break;
                case 0x4E:
                    arg = this.FetchWord();
                    value = this.Absolute();
                    break;
                case 0x5E:
                    arg = this.FetchWord();
                    value = this.AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken LSR");
                    break;
            }
            // Bit 0 goes to carry and a 0 fills bit 7, so N always ends up cleared: 0x03 becomes
            // 0x01 with C=1.
            cFlag = ((value & 0x1) == 0x1);
            value >>= 1;
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            switch (currentOpcode)
            {
                case 0x4A:
                    this.aReg = value;
                    this.cycle += 6L;
                    break;
                case 0x46:
                    this.ZeroPageWrite(value);
                    this.cycle += 15L;
                    break;
                case 0x56:
                    this.ZeroPageXWrite(value);
                    this.cycle += 18L;
                    break;
                case 0x4E:
                    this.AbsoluteWrite(value);
                    this.cycle += 18L;
                    break;
                case 0x5E:
                    this.AbsoluteXWrite(value);
                    this.cycle += 21L;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken LSR");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeNOP()
        {
            // Charged as a two-cycle instruction and reads no operand bytes. The table also sends
            // 0x32–0x34 and six undocumented one-byte codes here.
            cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeORA()
        {
            // 0x11 passes false to IndirectY, so (zp),Y ORA skips the page penalty in the same way
            // AND's 0x31 does.
            switch (currentOpcode)
            {
                case 0x09:
                    this.cycle += 6;
                    value = this.FetchByte();
                    break;
                case 0x05:
                    this.cycle += 9;
                    arg1 = this.FetchByte();
                    value = this.ZeroPage();
                    break;
                case 0x15:
                    this.cycle += 12;
                    arg1 = this.FetchByte();
                    value = this.ZeroPageX();
                    break;
                case 0x0D:
                    this.cycle += 12;
                    arg = this.FetchWord();
                    value = this.Absolute();
                    break;
                case 0x1D:
                    this.cycle += 12;
                    arg = this.FetchWord();
                    value = this.AbsoluteX(true);
                    break;
                case 0x19:
                    this.cycle += 12;
                    arg = this.FetchWord();
                    value = this.AbsoluteY(true);
                    break;
                case 0x01:
                    this.cycle += 18;
                    arg1 = this.FetchByte();
                    value = this.IndirectX();
                    break;
                case 0x11:
                    this.cycle += 15;
                    arg1 = this.FetchByte();
                    value = this.IndirectY(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ORA");
                    break;
            }
            aReg |= value;
            this.zFlag = ((this.aReg) == 0);
            this.sFlag = (((this.aReg & 0x80)) == 0x80);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodePHA()
        {
            // Push8 post-decrements sp, so the byte lands at 0x100|sp before the decrement.
            Push8(aReg);
            cycle += 9;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodePHP()
        {
            // bFlag is set before pushing, so the stored byte has bit 4 set, and bFlag stays set
            // afterwards.
            bFlag = true;
            PushStatus();
            cycle += 9;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodePLA()
        {
            // N and Z follow the pulled byte, unlike PHA, which changes no flags.
            aReg = Pull8();
            zFlag = (this.aReg == 0);
            sFlag = ((this.aReg & 0x80) == 0x80);
            cycle += 12;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodePLP()
        {
            PullStatus();
            cycle += 12;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeROL()
        {
            // Read-modify-write in two passes like ASL, rotating left through the carry.
            switch (currentOpcode)
            {
                case 0x2A:
                    value = this.aReg;
                    break;
                case 0x26:
                    arg1 = this.FetchByte();
                    value = this.ZeroPage();
                    break;
                case 0x36:
                    arg1 = this.FetchByte();
                    value = this.ZeroPageX();
                    break;
                case 0x2E:
                    arg = this.FetchWord();
                    value = this.Absolute();
                    break;
                case 0x3E:
                    arg = this.FetchWord();
                    value = this.AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ROL");
                    break;
            }
            // The old bit 7 is saved in bitholder before the old carry is shifted into bit 0, and
            // it becomes the new carry only afterwards: 0x81 with C=0 gives 0x02 and C=1; with C=1
            // it gives 0x03.
            this.bitholder = ((value & 0x80) == 0x80);
            value = (byte)(value << 1 | Convert.ToByte(cFlag));
            this.cFlag = this.bitholder;
            this.zFlag = (value == 0);
            this.sFlag = ((value & 0x80) == 0x80);
            switch (currentOpcode)
            {
                case 0x2A:
                    this.aReg = value;
                    this.cycle += 6;
                    break;
                case 0x26:
                    this.ZeroPageWrite(value);
                    cycle += 15;
                    break;
                case 0x36:
                    this.ZeroPageXWrite(value);
                    cycle += 18;
                    break;
                case 0x2E:
                    this.AbsoluteWrite(value);
                    cycle += 18;
                    break;
                case 0x3E:
                    this.AbsoluteXWrite(value);
                    cycle += 21;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ROL");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeROR()
        {
            switch (currentOpcode)
            {
                case 0x6A:
                    this.value = this.aReg;
                    break;
                case 0x66:
                    this.arg1 = this.FetchByte();
                    this.value = this.ZeroPage();
                    break;
                case 0x76:
                    this.arg1 = this.FetchByte();
                    this.value = this.ZeroPageX();
                    break;
                case 0x6E:
                    this.arg = this.FetchWord();
                    this.value = this.Absolute();
                    break;
                case 0x7E:
                    this.arg = this.FetchWord();
                    this.value = this.AbsoluteX(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ROR");
                    break;
            }
            // sFlag holds the old carry for a moment. That carry becomes bit 7 of the result, so
            // sFlag already equals the result's sign and is not recomputed: 0x01 with C=1 gives
            // 0x80, C=1, N=1, Z=0.
            sFlag = cFlag;

            this.cFlag = ((this.value & 1) == 1);
            this.value >>= 1;
            if (sFlag)
            {
                this.value |= 0x80;//old carry rotates into bit 7
            }
            this.zFlag = (this.value == 0);

            switch (currentOpcode)
            {
                case 0x6A:
                    this.aReg = this.value;
                    this.cycle += 6;
                    break;
                case 0x66:
                    this.ZeroPageWrite(this.value);
                    this.cycle += 15;
                    break;
                case 0x76:
                    this.ZeroPageXWrite(this.value);
                    this.cycle += 18;
                    break;
                case 0x6E:
                    this.AbsoluteWrite(this.value);
                    this.cycle += 18;
                    break;
                case 0x7E:
                    this.AbsoluteXWrite(this.value);
                    this.cycle += 21;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken ROR");
                    break;
            }
            return;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeRTI()
        {
            // Status is pulled before pc because interrupt entry pushes pc first and status last.
            // Unlike RTS, the pulled pc is used unchanged.
            PullStatus();
            pc = Pull16();
            cycle += 18;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeRTS()
        {
            // Pull16 gives the address of the JSR's last byte, and the increment moves to the
            // instruction after it.
            pc = this.Pull16();
            pc++;
            cycle += 18;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSBC()
        {
            // The operand fetch uses the same modes and costs as ADC, except that 0xF1 skips the
            // page penalty.
            switch (currentOpcode)
            {
                case 0xE9:
                    cycle += 6L;
                    value = FetchByte();
                    break;
                case 0xE5:
                    cycle += 9L;
                    arg1 = FetchByte();
                    value = ZeroPage();
                    break;
                case 0xF5:
                    cycle += 12L;
                    arg1 = FetchByte();
                    value = ZeroPageX();
                    break;
                case 0xED:
                    cycle += 12L;
                    arg = FetchWord();
                    value = Absolute();
                    break;
                case 0xFD:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteX(true);
                    break;
                case 0xF9:
                    cycle += 12L;
                    arg = FetchWord();
                    value = AbsoluteY(true);
                    break;
                case 0xE1:
                    cycle += 18L;
                    arg1 = FetchByte();
                    value = IndirectX();
                    break;
                case 0xF1:
                    cycle += 15L;
                    arg1 = FetchByte();
                    value = IndirectY(false);
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken SBC");
                    break;
            }
            // Subtraction is done as A + ~M + C, so carry means no borrow. A 0x10 minus 0x01 with
            // C=1: value becomes 0xFE, the sum is 0x10F, so C=1 and A=0x0F. With C=0 the result is
            // one lower.
            value ^= 0xff;
            long res = aReg + value + (cFlag ? 1 : 0);
            cFlag = res > 0xff;
            // Same overflow test as ADC, applied to the inverted operand: 0x80 minus 0x01 with C=1
            // gives 0x7F, and the sign change sets V.
            oFlag = ((res ^ aReg) & (res ^ value) & 0x80) != 0;
            aReg = (byte)res;
            zFlag = (aReg == 0);
            sFlag = ((this.aReg & 0x80) == 0x80);

            return;
        }

        //Sets flags defined
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSEC()
        {
            // Programs set carry before an SBC so that no borrow is subtracted.
            cFlag = true;
            this.cycle += 6L;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSED()
        {
            // Sets D only; no arithmetic in this class reads it.
            this.dFlag = true;
            this.cycle += 6;
            return;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSEI()
        {
            this.PollIRQ();
            iFlag = true;
            cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSTA()
        {
            // Stores never read the destination and never take a page penalty. The indexed and
            // indirect forms charge fixed costs of 12, 15 or 18, and flags are unchanged.
            switch (currentOpcode)
            {
                case 0x85:
                    arg1 = FetchByte();
                    ZeroPageWrite(aReg);
                    cycle += 9;
                    break;
                case 0x95:
                    arg1 = FetchByte();
                    ZeroPageXWrite(aReg);
                    cycle += 12;
                    break;
                case 0x8D:
                    arg = FetchWord();
                    AbsoluteWrite(aReg);
                    cycle += 12;
                    break;
                case 0x9D:
                    arg = FetchWord();
                    AbsoluteXWrite(aReg);
                    cycle += 15;
                    break;
                case 0x99:
                    arg = FetchWord();
                    AbsoluteYWrite(aReg);
                    cycle += 15;
                    break;
                case 0x81:
                    arg1 = FetchByte();
                    IndirectXWrite(aReg);
                    cycle += 18;
                    break;
                case 0x91:
                    arg1 = FetchByte();
                    IndirectYWrite(aReg);
                    cycle += 18;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken STA");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSTX()
        {
            // The zero-page indexed form 0x96 uses Y because X is the value being stored.
            switch (currentOpcode)
            {
                case 0x86:
                    arg1 = this.FetchByte();
                    this.ZeroPageWrite(this.xReg);
                    cycle += 9;
                    break;
                case 0x96:
                    arg1 = this.FetchByte();
                    this.ZeroPageYWrite(this.xReg);
                    cycle += 12;
                    break;
                case 0x8E:
                    arg = this.FetchWord();
                    this.AbsoluteWrite(this.xReg);
                    cycle += 12;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken STX");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeSTY()
        {
            // The zero-page indexed form 0x94 uses X; there is no absolute indexed form.
            switch (currentOpcode)
            {
                case 0x84:
                    arg1 = this.FetchByte();
                    this.ZeroPageWrite(this.yReg);
                    cycle += 9;
                    break;
                case 0x94:
                    arg1 = this.FetchByte();
                    this.ZeroPageXWrite(this.yReg);
                    cycle += 12;
                    break;

                case 0x8C:
                    arg = this.FetchWord();
                    this.AbsoluteWrite(this.yReg);
                    cycle += 12;
                    break;
                default:
                    bus.core.state = Core.STATE.STOP;
                    Debug.Log("Broken STY");
                    break;
            }
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTAX()
        {
            // Transfers set Z and N from the copied byte: copying 0x80 gives N=1 and Z=0.
            this.xReg = this.aReg;
            this.zFlag = (this.xReg == 0);
            this.sFlag = ((this.xReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTAY()
        {
            this.yReg = aReg;
            this.zFlag = (this.yReg == 0);
            this.sFlag = ((this.yReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTSX()
        {
            // Copies sp into X, so Z and N reflect the stack pointer: with sp at 0xFD, N=1.
            this.xReg = this.sp;
            this.zFlag = (this.xReg == 0);
            this.sFlag = ((this.xReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTXA()
        {
            this.aReg = this.xReg;
            this.zFlag = (this.aReg == 0);
            this.sFlag = ((this.aReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTXS()
        {
            // The only transfer here that leaves flags unchanged. The next push goes to 0x100 OR
            // X.
            this.sp = this.xReg;
            this.cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTYA()
        {
            this.aReg = this.yReg;
            this.zFlag = (this.aReg == 0);
            this.sFlag = ((this.aReg & 0x80) == 0x80);
            this.cycle += 6;
            return;
        }

        /// <summary>
        /// Does nothing and adds no cycles, so an unlisted opcode moves pc past only its single
        /// opcode byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeILL()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeAXS()
        {
            //Logic AND of the contents of the A and X registers, minus the value of a byte without borrow, and place the result in X.
            arg1 = this.FetchByte();
            // The immediate is subtracted from A AND X in int, so a negative result stays visible
            // instead of wrapping. V is left untouched.
            int res = (aReg & xReg) - arg1;
            this.sFlag = (res & 0x80) != 0;
            this.zFlag = ((res & 0xff) == 0);
            // Carry is set when the result is not negative. For res ≥ 0, ~res is negative and the
            // arithmetic shift keeps it nonzero; for res from -255 to -1, ~res lies in 0..254 and
            // shifts to 0. With A&X 0x10 and operand 0x20, res is -16, so C=0, X=0xF0, N=1 and
            // Z=0.
            this.cFlag = ((~res) >> 8 != 0);
            this.xReg = (byte)(res & 0xff);

            cycle += 6;
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void OpcodeTOP()
        {
            // Fetches an absolute address and reads at that address plus X only for the bus access
            // and a possible page-cross charge. The byte is discarded, and no register or flag
            // changes.
            arg = FetchWord();
            AbsoluteX(true);
            cycle += 12;
        }

        #region Interrupts
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void NMIHandler()
        {
            cycle += 21;
            bFlag = false;
            Push16(pc);
            PushStatus();
            iFlag = true;
            pc = bus.ReadMemory16(0xfffa);
            return;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void IRQ()
        {
            // Same entry sequence as NMIHandler, through the 0xFFFE vector it shares with BRK. Bit
            // 4 clear in the pushed status tells it apart from BRK on the stack. irqRequest is
            // left set.
            cycle += 21;
            bFlag = false;
            Push16(pc);
            PushStatus();
            iFlag = true;
            pc = bus.ReadMemory16(0xfffe);
            return;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PollIRQ()
        {
            if (irqRequest && !iFlag)
            {
                IRQ();
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RunIns()
        {
            // Runs exactly one instruction through the delegate table. It neither checks refCycle
            // nor clocks the mapper or P12; those steps happen only in RunScanline.
            currentOpcode = bus.ReadMemory8(pc++);
            opcodes[currentOpcode]();
        }

        public void RunScanline()
        {
            // Advances the cumulative target by one scanline's budget. Any overshoot from the
            // previous scanline is automatically taken out of this one.
            refCycle += core.CyclesPerScanline;
            // p12 is preset for scanlines 240 through 260, which makes P12 skip its clock on those
            // lines; on every other line it starts false.
            p12 = (bus.ppu.currentScanline >= 240 && bus.ppu.currentScanline < 261);
            // The threshold sits 80 units before this scanline's end target.
            p12Timing = refCycle - 80;
            // Snapshots the counter so the mapper is clocked with exactly what this scanline
            // consumed, including any overshoot.
            oldCycle = cycle;
            // Each pass runs one whole instruction and leaves through break_out once cycle reaches
            // refCycle. The test comes after the instruction, so instructions are never split and
            // the last one may overshoot the target.
            while (true)
            {
                currentOpcode = bus.ReadMemory8(pc++);
                // The inline switch uses the same opcode-to-handler pairs that InitOpcodeTable
                // installs. A new opcode must be added in both places, or RunIns and RunScanline
                // will disagree.
                switch (currentOpcode)
                {
                    case 0x00:
                        OpcodeBRK();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x01:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x05:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x06:
                        OpcodeASL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x08:
                        OpcodePHP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x09:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x0A:
                        OpcodeASL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x0D:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x0E:
                        OpcodeASL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x10:
                        OpcodeBPL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x11:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x15:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x16:
                        OpcodeASL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x18:
                        OpcodeCLC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x19:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x1D:
                        OpcodeORA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x1E:
                        OpcodeASL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x20:
                        OpcodeJSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x21:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x24:
                        OpcodeBIT();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x25:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x26:
                        OpcodeROL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x28:
                        OpcodePLP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x29:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x2A:
                        OpcodeROL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x2C:
                        OpcodeBIT();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x2D:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x2E:
                        OpcodeROL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x30:
                        OpcodeBMI();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x31:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x32:
                        OpcodeNOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x33:
                        OpcodeNOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x34:
                        OpcodeNOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x35:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x36:
                        OpcodeROL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x38:
                        OpcodeSEC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x39:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x3D:
                        OpcodeAND();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x3E:
                        OpcodeROL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x40:
                        OpcodeRTI();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x41:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x45:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x46:
                        OpcodeLSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x48:
                        OpcodePHA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x49:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x4A:
                        OpcodeLSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x4C:
                        OpcodeJMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x4D:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x4E:
                        OpcodeLSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x50:
                        OpcodeBVC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x51:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x55:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x56:
                        OpcodeLSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x58:
                        OpcodeCLI();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x59:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x5D:
                        OpcodeEOR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x5E:
                        OpcodeLSR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x60:
                        OpcodeRTS();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x61:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x65:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x66:
                        OpcodeROR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x68:
                        OpcodePLA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x69:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x6A:
                        OpcodeROR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x6C:
                        OpcodeJMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x6D:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x6E:
                        OpcodeROR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x70:
                        OpcodeBVS();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x71:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x75:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x76:
                        OpcodeROR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x78:
                        OpcodeSEI();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x79:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x7D:
                        OpcodeADC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x7E:
                        OpcodeROR();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x81:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x84:
                        OpcodeSTY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x85:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x86:
                        OpcodeSTX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x88:
                        OpcodeDEY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x8A:
                        OpcodeTXA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x8C:
                        OpcodeSTY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x8D:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x8E:
                        OpcodeSTX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x90:
                        OpcodeBCC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x91:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x94:
                        OpcodeSTY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x95:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x96:
                        OpcodeSTX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x98:
                        OpcodeTYA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x99:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x9A:
                        OpcodeTXS();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0x9D:
                        OpcodeSTA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA0:
                        OpcodeLDY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA1:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA2:
                        OpcodeLDX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA4:
                        OpcodeLDY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA5:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA6:
                        OpcodeLDX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA8:
                        OpcodeTAY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xA9:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xAA:
                        OpcodeTAX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xAC:
                        OpcodeLDY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xAD:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xAE:
                        OpcodeLDX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB0:
                        OpcodeBCS();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB1:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB4:
                        OpcodeLDY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB5:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB6:
                        OpcodeLDX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB8:
                        OpcodeCLV();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xB9:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xBA:
                        OpcodeTSX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xBC:
                        OpcodeLDY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xBD:
                        OpcodeLDA();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xBE:
                        OpcodeLDX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC0:
                        OpcodeCPY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC1:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC4:
                        OpcodeCPY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC5:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC6:
                        OpcodeDEC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC8:
                        OpcodeINY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xC9:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xCA:
                        OpcodeDEX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xCC:
                        OpcodeCPY();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xCD:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xCE:
                        OpcodeDEC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD0:
                        OpcodeBNE();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD1:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD5:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD6:
                        OpcodeDEC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD8:
                        OpcodeCLD();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xD9:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xDD:
                        OpcodeCMP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xDE:
                        OpcodeDEC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE0:
                        OpcodeCPX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE1:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE4:
                        OpcodeCPX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE5:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE6:
                        OpcodeINC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE8:
                        OpcodeINX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xE9:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xEA:
                        OpcodeNOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xEC:
                        OpcodeCPX();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xED:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xEE:
                        OpcodeINC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF0:
                        OpcodeBEQ();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF1:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF5:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF6:
                        OpcodeINC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF8:
                        OpcodeSED();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xF9:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xFD:
                        OpcodeSBC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xFE:
                        OpcodeINC();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xFC:
                        OpcodeTOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    case 0xCB:
                        OpcodeAXS();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    // Six undocumented one-byte codes share the plain NOP handler and its 6-unit
                    // cost.
                    case 0x1A:
                    case 0x3A:
                    case 0x5A:
                    case 0x7A:
                    case 0xDA:
                    case 0xFA:
                        OpcodeNOP();
                        if (cycle >= refCycle) goto break_out;
                        break;
                    // Any opcode not listed falls to OpcodeILL, which adds no cycles. Only
                    // instructions that charge cycles move the loop toward its exit.
                    default:
                        OpcodeILL();
                        if (cycle >= refCycle) goto break_out;
                        break;
                }
            }
        // The loop exits only once cycle is at least refCycle, which is above p12Timing, so P12
        // clocks the PPU once on each scanline where p12 started false.
        break_out:
            P12();
            // The difference since oldCycle is cast to int. It covers one scanline's budget plus
            // any overshoot, so it stays small.
            bus.mapper.ClockCPU((int)(cycle - oldCycle));
        }

        /// <summary>
        /// True once this scanline's P12 clock has been issued or suppressed; RunScanline resets it
        /// at the start of each scanline.
        /// </summary>
        bool p12;
        /// <summary>
        /// Counter value that must be passed before P12 clocks the PPU: refCycle minus 80 for the
        /// current scanline.
        /// </summary>
        long p12Timing;
        long oldCycle;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void P12()
        {

            // p12 is latched to true before the PPU is clocked, so a second call on the same
            // scanline does nothing.
            if (!p12)
            {
                if (cycle > p12Timing)
                {
                    p12 = true;
                    bus.ppu.P12Clock();
                }
            }
        }

        /// <summary>
        /// Fills all 256 slots with OpcodeILL first, so an unlisted opcode reaches a do-nothing
        /// handler instead of a null entry, then overwrites the implemented codes. Each method
        /// group becomes a delegate bound to this instance.
        /// </summary>
        void InitOpcodeTable()
        {
            opcodes = new System.Action[256];
            for (int i = 0; i < opcodes.Length; i++)
                opcodes[i] = OpcodeILL;
            opcodes[0x00] = OpcodeBRK;
            opcodes[0x01] = OpcodeORA;
            opcodes[0x05] = OpcodeORA;
            opcodes[0x06] = OpcodeASL;
            opcodes[0x08] = OpcodePHP;
            opcodes[0x09] = OpcodeORA;
            opcodes[0x0A] = OpcodeASL;
            opcodes[0x0D] = OpcodeORA;
            opcodes[0x0E] = OpcodeASL;
            opcodes[0x10] = OpcodeBPL;
            opcodes[0x11] = OpcodeORA;
            opcodes[0x15] = OpcodeORA;
            opcodes[0x16] = OpcodeASL;
            opcodes[0x18] = OpcodeCLC;
            opcodes[0x19] = OpcodeORA;
            opcodes[0x1D] = OpcodeORA;
            opcodes[0x1E] = OpcodeASL;
            opcodes[0x20] = OpcodeJSR;
            opcodes[0x21] = OpcodeAND;
            opcodes[0x24] = OpcodeBIT;
            opcodes[0x25] = OpcodeAND;
            opcodes[0x26] = OpcodeROL;
            opcodes[0x28] = OpcodePLP;
            opcodes[0x29] = OpcodeAND;
            opcodes[0x2A] = OpcodeROL;
            opcodes[0x2C] = OpcodeBIT;
            opcodes[0x2D] = OpcodeAND;
            opcodes[0x2E] = OpcodeROL;
            opcodes[0x30] = OpcodeBMI;
            opcodes[0x31] = OpcodeAND;
            opcodes[0x32] = OpcodeNOP;
            opcodes[0x33] = OpcodeNOP;
            opcodes[0x34] = OpcodeNOP;
            opcodes[0x35] = OpcodeAND;
            opcodes[0x36] = OpcodeROL;
            opcodes[0x38] = OpcodeSEC;
            opcodes[0x39] = OpcodeAND;
            opcodes[0x3D] = OpcodeAND;
            opcodes[0x3E] = OpcodeROL;
            opcodes[0x40] = OpcodeRTI;
            opcodes[0x41] = OpcodeEOR;
            opcodes[0x45] = OpcodeEOR;
            opcodes[0x46] = OpcodeLSR;
            opcodes[0x48] = OpcodePHA;
            opcodes[0x49] = OpcodeEOR;
            opcodes[0x4A] = OpcodeLSR;
            opcodes[0x4C] = OpcodeJMP;
            opcodes[0x4D] = OpcodeEOR;
            opcodes[0x4E] = OpcodeLSR;
            opcodes[0x50] = OpcodeBVC;
            opcodes[0x51] = OpcodeEOR;
            opcodes[0x55] = OpcodeEOR;
            opcodes[0x56] = OpcodeLSR;
            opcodes[0x58] = OpcodeCLI;
            opcodes[0x59] = OpcodeEOR;
            opcodes[0x5D] = OpcodeEOR;
            opcodes[0x5E] = OpcodeLSR;
            opcodes[0x60] = OpcodeRTS;
            opcodes[0x61] = OpcodeADC;
            opcodes[0x65] = OpcodeADC;
            opcodes[0x66] = OpcodeROR;
            opcodes[0x68] = OpcodePLA;
            opcodes[0x69] = OpcodeADC;
            opcodes[0x6A] = OpcodeROR;
            opcodes[0x6C] = OpcodeJMP;
            opcodes[0x6D] = OpcodeADC;
            opcodes[0x6E] = OpcodeROR;
            opcodes[0x70] = OpcodeBVS;
            opcodes[0x71] = OpcodeADC;
            opcodes[0x75] = OpcodeADC;
            opcodes[0x76] = OpcodeROR;
            opcodes[0x78] = OpcodeSEI;
            opcodes[0x79] = OpcodeADC;
            opcodes[0x7D] = OpcodeADC;
            opcodes[0x7E] = OpcodeROR;
            opcodes[0x81] = OpcodeSTA;
            opcodes[0x84] = OpcodeSTY;
            opcodes[0x85] = OpcodeSTA;
            opcodes[0x86] = OpcodeSTX;
            opcodes[0x88] = OpcodeDEY;
            opcodes[0x8A] = OpcodeTXA;
            opcodes[0x8C] = OpcodeSTY;
            opcodes[0x8D] = OpcodeSTA;
            opcodes[0x8E] = OpcodeSTX;
            opcodes[0x90] = OpcodeBCC;
            opcodes[0x91] = OpcodeSTA;
            opcodes[0x94] = OpcodeSTY;
            opcodes[0x95] = OpcodeSTA;
            opcodes[0x96] = OpcodeSTX;
            opcodes[0x98] = OpcodeTYA;
            opcodes[0x99] = OpcodeSTA;
            opcodes[0x9A] = OpcodeTXS;
            opcodes[0x9D] = OpcodeSTA;
            opcodes[0xA0] = OpcodeLDY;
            opcodes[0xA1] = OpcodeLDA;
            opcodes[0xA2] = OpcodeLDX;
            opcodes[0xA4] = OpcodeLDY;
            opcodes[0xA5] = OpcodeLDA;
            opcodes[0xA6] = OpcodeLDX;
            opcodes[0xA8] = OpcodeTAY;
            opcodes[0xA9] = OpcodeLDA;
            opcodes[0xAA] = OpcodeTAX;
            opcodes[0xAC] = OpcodeLDY;
            opcodes[0xAD] = OpcodeLDA;
            opcodes[0xAE] = OpcodeLDX;
            opcodes[0xB0] = OpcodeBCS;
            opcodes[0xB1] = OpcodeLDA;

            opcodes[0xB4] = OpcodeLDY;
            opcodes[0xB5] = OpcodeLDA;
            opcodes[0xB6] = OpcodeLDX;
            opcodes[0xB8] = OpcodeCLV;
            opcodes[0xB9] = OpcodeLDA;
            opcodes[0xBA] = OpcodeTSX;
            opcodes[0xBC] = OpcodeLDY;
            opcodes[0xBD] = OpcodeLDA;
            opcodes[0xBE] = OpcodeLDX;
            opcodes[0xC0] = OpcodeCPY;
            opcodes[0xC1] = OpcodeCMP;
            opcodes[0xC4] = OpcodeCPY;
            opcodes[0xC5] = OpcodeCMP;
            opcodes[0xC6] = OpcodeDEC;
            opcodes[0xC8] = OpcodeINY;
            opcodes[0xC9] = OpcodeCMP;
            opcodes[0xCA] = OpcodeDEX;
            opcodes[0xCC] = OpcodeCPY;
            opcodes[0xCD] = OpcodeCMP;
            opcodes[0xCE] = OpcodeDEC;
            opcodes[0xD0] = OpcodeBNE;
            opcodes[0xD1] = OpcodeCMP;

            opcodes[0xD5] = OpcodeCMP;
            opcodes[0xD6] = OpcodeDEC;
            opcodes[0xD8] = OpcodeCLD;
            opcodes[0xD9] = OpcodeCMP;
            opcodes[0xDD] = OpcodeCMP;
            opcodes[0xDE] = OpcodeDEC;
            opcodes[0xE0] = OpcodeCPX;
            opcodes[0xE1] = OpcodeSBC;
            opcodes[0xE4] = OpcodeCPX;
            opcodes[0xE5] = OpcodeSBC;
            opcodes[0xE6] = OpcodeINC;
            opcodes[0xE8] = OpcodeINX;
            opcodes[0xE9] = OpcodeSBC;
            opcodes[0xEA] = OpcodeNOP;
            opcodes[0xEC] = OpcodeCPX;
            opcodes[0xED] = OpcodeSBC;
            opcodes[0xEE] = OpcodeINC;
            opcodes[0xF0] = OpcodeBEQ;
            opcodes[0xF1] = OpcodeSBC;

            opcodes[0xF5] = OpcodeSBC;
            opcodes[0xF6] = OpcodeINC;
            opcodes[0xF8] = OpcodeSED;
            opcodes[0xF9] = OpcodeSBC;
            opcodes[0xFD] = OpcodeSBC;
            opcodes[0xFE] = OpcodeINC;
            // 0xFC is the only multi-byte undocumented NOP form with a handler here; it consumes
            // two operand bytes through TOP.
            opcodes[0xFC] = OpcodeTOP;

            //Unofficial opcodes
            opcodes[0xCB] = OpcodeAXS;

            //Then false NOP's:
            opcodes[0x1A] = opcodes[0x3A] = opcodes[0x5A] = opcodes[0x7A] = opcodes[0xDA] = opcodes[0xFA] = OpcodeNOP;//NOP 1 
        }

        /// <summary>
        /// Writes the cycle counters, registers, flags and pending IRQ in a fixed order: two
        /// Int64s, four bytes, a UInt16 and eight booleans. The scratch fields and the scanline
        /// fields p12, p12Timing and oldCycle are not saved.
        /// </summary>
        public void SaveState(BinaryWriter writer)
        {
            writer.Write(cycle);
            writer.Write(refCycle);
            writer.Write(aReg);
            writer.Write(xReg);
            writer.Write(yReg);
            writer.Write(sp);
            writer.Write(pc);
            writer.Write(cFlag);
            writer.Write(zFlag);
            writer.Write(iFlag);
            writer.Write(dFlag);
            writer.Write(bFlag);
            writer.Write(oFlag);
            writer.Write(sFlag);
            writer.Write(irqRequest);
        }
        /// <summary>
        /// Must read in exactly the order and widths that SaveState writes. A field added to one
        /// method has to be added to the other at the same position, or every later value shifts.
        /// </summary>
        public void LoadState(BinaryReader reader)
        {
            cycle = reader.ReadInt64();
            refCycle = reader.ReadInt64();
            aReg = reader.ReadByte();
            xReg = reader.ReadByte();
            yReg = reader.ReadByte();
            sp = reader.ReadByte();
            pc = reader.ReadUInt16();
            cFlag = reader.ReadBoolean();
            zFlag = reader.ReadBoolean();
            iFlag = reader.ReadBoolean();
            dFlag = reader.ReadBoolean();
            bFlag = reader.ReadBoolean();
            oFlag = reader.ReadBoolean();
            sFlag = reader.ReadBoolean();
            irqRequest = reader.ReadBoolean();
        }
    }
}
