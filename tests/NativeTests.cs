/*
 * Checks that the native loader opens a shared library, calls into it, frees it and reports
 * failures, and that MyNAudio plays a WAV file into the output file named by an environment
 * variable. The audio test writes a known sample sequence and polls until the output holds enough
 * bytes. It then compares every played float against the scaled input.
 */
using System.Runtime.InteropServices;
using MyLib.Class;
using MyLib.Func;
using MyNAudioLib;
using NAudio.Wave;
using static Tests.TestUtil;

namespace Tests
{
    /// <summary>Runs through the kernel32 and winmm stand-ins (stubs/) that the test build puts beside the tests.</summary>
    public class NativeTests
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate double CosDelegate(double x);

        // Environment.SetEnvironmentVariable does not reach a native getenv on Linux.
        [DllImport("libc.so.6")]
        private static extern int setenv(string name, string value, int overwrite);

        [DllImport("libc.so.6")]
        private static extern IntPtr dlopen(string file, int mode);

        [Fact]
        public void DllLoader_LoadsCallsAndFrees_MissingFunctionOrLibraryFails()
        {
            var libm = new MyDllLoaderClass("libm.so.6");
            Assert.Equal("", libm.LastErr);
            // The cosine of zero is exactly 1.0, so exact equality holds.
            Assert.Equal(1.0, libm.GetProcDelegate<CosDelegate>("cos")(0));
            Assert.Throws<InvalidOperationException>(() => libm.GetProcDelegate<CosDelegate>("no_such_function"));
            Assert.True(libm.Free());

            // Free then Dispose lets the library go once: another loader's hold keeps it loaded (RTLD_NOLOAD | RTLD_LAZY).
            var first = new MyDllLoaderClass("libBrokenLocale.so.1");
            using var second = new MyDllLoaderClass("libBrokenLocale.so.1");
            first.Free();
            first.Dispose();
            // With RTLD_NOLOAD, dlopen returns non-zero only if the library is still loaded, which
            // shows that the second loader's hold outlived the first loader's Free and Dispose.
            Assert.NotEqual(IntPtr.Zero, dlopen("libBrokenLocale.so.1", 4 | 1));

            var missing = new MyDllLoaderClass("/no/such/lib.so");
            // The failed constructor leaves LastErr set, and a later Load of the same path fails
            // again.
            Assert.Equal("GetLastError：126", missing.LastErr);
            Assert.False(missing.Load("/no/such/lib.so"));
            Assert.StartsWith("/no/such/lib.so: cannot open shared object file", MyWin32API.GetErrorMessage(126));
        }

        [Fact]
        public void MyNAudio_PlaysEverySampleInOrderAtTheGivenVolume()
        {
            var dir = NewTempDir();
            var wav = Path.Combine(dir, "t.wav");
            // Because 37 and 2000 share no factor, i*37 % 2000 visits each value in 0..1999 once,
            // and the result spans -16000..15984; for example, i=1 gives (37-1000)*16 = -15408.
            var samples = Enumerable.Range(0, 2000).Select(i => (short)((i * 37 % 2000 - 1000) * 16)).ToArray();
            using (var writer = new WaveFileWriter(wav, new WaveFormat(8000, 16, 1)))
            {
                writer.WriteSamples(samples, 0, samples.Length);
            }
            var device = Path.Combine(dir, "device.raw");
            setenv("WINMM_STUB_OUT", device, 1);

            MyNAudio.Play(wav, 0.5f);
            var deadline = DateTime.Now.AddSeconds(10);
            // Each mono 16-bit sample comes out as one 4-byte float, so 2000 samples need 8000
            // bytes; the ten-second deadline ends the wait if they never arrive.
            while ((!File.Exists(device) || new FileInfo(device).Length < samples.Length * 4) && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            MyNAudio.Stop();

            var played = MemoryMarshal.Cast<byte, float>(File.ReadAllBytes(device)).ToArray();
            Assert.True(samples.Length <= played.Length);
            // Each expected value is the sample scaled to -1..1 and then halved by the volume;
            // -15408 gives about -0.2351.
            Assert.Equal(samples.Select(s => s / 32768f * 0.5f), played.Take(samples.Length));
            // Anything written after the last sample must be silence.
            Assert.All(played.Skip(samples.Length), x => Assert.Equal(0f, x));
        }
    }
}
