/*
 * Runs real Unix programs through ProcessExtensions: one test checks that Start hands the callback
 * a process that has not started and delivers its redirected output, and the other checks that
 * KillSiblings spares the caller while KillByName ends every match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ERP.Domain.Utilities;
using Xunit;

namespace ERP.Domain.Tests
{
    public class ProcessExtensionsTests
    {
        [Fact]
        public void StartHandsTheUnstartedProcessToTheCallbackAndItsOutputToTheHandlerAttached()
        {
            var lines = new List<string>();
            // echo receives two arguments, a b and c, and prints them as the single line a b c.
            var process = ProcessExtensions.Start("/bin/echo", @"""a b"" ""c""", (ref Process handedOn) =>
            {
                // A lambda cannot capture a ref parameter, so the process is copied to a local
                // first; Id throws until the process has started.
                var unstarted = handedOn;
                Assert.Throws<InvalidOperationException>(() => unstarted.Id);
                unstarted.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            });
            // The parameterless WaitForExit also waits for the asynchronous output to drain, so
            // lines is complete before the assertion.
            process.WaitForExit();
            Assert.Equal(new[] { "a b c" }, lines);
        }

        [Fact]
        public void KillSiblingsEndsTheOthersOfItsNameAndKillByNameEndsTheRest()
        {
            // A randomly named copy of sleep gives both processes a name no other process shares,
            // so the kills touch only these two.
            var name = "jlv" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            try
            {
                var first = ProcessExtensions.Start(program, "60", (ref Process process) => { });
                var second = ProcessExtensions.Start(program, "60", (ref Process process) => { });
                first.KillSiblings();
                Assert.True(second.WaitForExit(10000));
                Assert.False(first.HasExited);
                ProcessExtensions.KillByName(name);
                Assert.True(first.WaitForExit(10000));
            }
            finally
            {
                File.Delete(program);
            }
        }
    }
}
