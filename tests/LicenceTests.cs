using System.ComponentModel;
using System.Reflection;
using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;
using Xunit;

namespace BinaryDOM.Tests;

/// <summary>Each test puts back the ID file it found and resets the cached status.</summary>
public class LicenceTests
{
    internal static readonly string Key = FileManager.GetFileName(FileLocation.LOC_ROOT, "BinaryDOM.key");
    static void Reset() => typeof(Licenser).GetField("status", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, LicenseStatus.Unchecked);

    internal static void WithIdFile(Action setup, Action check)
    {
        var saved = File.Exists(Key) ? File.ReadAllBytes(Key) : null;
        Reset();
        try
        {
            setup();
            Reset();
            check();
        }
        finally
        {
            if (saved == null) File.Delete(Key); else File.WriteAllBytes(Key, saved);
            Reset();
        }
    }

    [Fact]
    public void NoIdFile_TrialUnregistered_LibraryWorks() => WithIdFile(() => File.Delete(Key), () =>
    {
        Assert.Equal(LicenseStatus.Unregistered, Licenser.Status);
        Assert.Equal("3", TF.Q(TF.Doc(), "n"));
    });

    [Theory]
    [InlineData("00112233445566778899AABBCCDDEEFF")]
    [InlineData("not hex")]
    public void RegNow_RefusesBadCode_StatusKept(string code) => WithIdFile(() => { }, () =>
    {
        var before = Licenser.Status;
        Assert.False(Licenser.RegNow("Tester", code));
        Assert.Equal(before, Licenser.Status);
    });

    [Fact]
    public void DamagedIdFile_Error_LibraryRefuses() => WithIdFile(() => File.WriteAllText(Key, "damaged!"), () =>
    {
        Assert.Equal(LicenseStatus.Error, Licenser.Status);
        Assert.Throws<LicenseException>(() => new BinSchemaSet());
    });

    [Fact]
    public void PastTrialDate_Expired_LibraryRefuses() => WithIdFile(() =>
    {
        _ = Licenser.Status; // a check first, so the past date below is not kept beyond the ID file
        var key = new CryptoBlob();
        key.ZeroFill(16);
        typeof(Licenser).GetMethod("SaveIDFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [(byte)1, DateTime.Now.AddDays(-1).Ticks, key, ""]);
    }, () =>
    {
        Assert.Equal(LicenseStatus.Expired, Licenser.Status);
        Assert.Throws<LicenseException>(() => new BinSchemaSet());
    });
}
