using System;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using Xunit;

namespace DalvaRen.Tests
{
    [Collection("Lua")]
    public class LuaTests : IDisposable
    {
        readonly List<string> log = new List<string>();
        readonly Action<string> output, input, error;
        readonly Action clear;

        public LuaTests()
        {
            ScriptManager.Ins.Clear();
            Script.onNewOutput += output = s => log.Add("out:" + s);
            Script.onNewInput += input = s => log.Add("in:" + s);
            Script.onNewError += error = s => log.Add("err:" + s);
            Script.onClear += clear = () => log.Add("clear");
        }

        public void Dispose()
        {
            Script.onNewOutput -= output;
            Script.onNewInput -= input;
            Script.onNewError -= error;
            Script.onClear -= clear;
            ScriptManager.Ins.Clear();
        }

        [Fact]
        public void ConsoleOutputAndErrorsReachTheEvents()
        {
            Script.DoString("print('a', 1 + 1, nil)");
            Script.DoString("return 3");
            Script.DoString("error('bad')");
            Script.DoString("x =");
            Script.DoString("clear()");
            Assert.Equal(new[] { "in:print('a', 1 + 1, nil)", "out:a\t2\tnil", "in:return 3", "out:3", "in:error('bad')",
                "err:[string \"console\"]:1: bad", "in:x =", "err:[string \"console\"]:1: unexpected symbol near <eof>", "in:clear()", "clear" }, log);
        }

        [Fact]
        public void InputMaskJoinsEnabledScriptsAndSkipsFailedOnes()
        {
            var m = ScriptManager.Ins;
            m.CreateNewScript("a", "function input(pad) return pad == 0 and 0x01 or 0x80 end", "pad", true);
            var off = m.CreateNewScript("b", "function input(pad) return 0x08 end", "pad", false);
            var bad = m.CreateNewScript("c", "n = 0 function input(pad) n = n + 1 if n > 1 then error('late') end return 0x10 end", "pad", true);
            Assert.Equal(0x11, m.RunInputProcess(0));
            Assert.Equal(0x80, m.RunInputProcess(1));
            Assert.True(bad.error);
            Assert.Equal(new[] { "err:c: [string \"c\"]:1: late" }, log);
            Assert.Equal(0x01, m.RunInputProcess(0));
            off.enable = true;
            Assert.Equal(0x09, m.RunInputProcess(0));
            off.Delete();
            Assert.Null(m.GetScript("b"));
            Assert.Equal(0x01, m.RunInputProcess(0));
        }
    }
}
