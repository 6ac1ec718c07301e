using System;
using System.IO;
using Xunit;

public class ServicesTests
{
    [Fact]
    public void LicenceKeysAreRefusedWithTheErrorMessageCleared()
    {
        AirParrotNative.AirParrotNative native = RecordingCallback.Start(out RecordingCallback callback);
        Assert.False(native.ValidateLicenseKey("ABCD-EFGH-IJKL-MNOP"));
        Assert.Equal(new[] { "licence clear" }, callback.Events);
        new Zaltefen.SQLicenseValidation(null).SetUseQAEndpoints(true);
        Assert.True(Module1._useQAEndpoints);
    }
}
