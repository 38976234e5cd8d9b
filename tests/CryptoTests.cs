using System;
using System.Diagnostics;
using System.IO;
using Common;
using Dal.bi;
using Xunit;

public class CryptoTests
{
    private static void OpenSsl(string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    [Fact]
    public void RsaEncryptDataDecryptsWithThePrivateKey()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        string key = Path.Combine(folder, "key.pem"), pub = Path.Combine(folder, "pub.pem"), cipher = Path.Combine(folder, "cipher"), plain = Path.Combine(folder, "plain");
        // openssl must be on the PATH; any non-zero exit fails the test.
        OpenSsl("genrsa -out " + key + " 1024");
        OpenSsl("rsa -in " + key + " -pubout -out " + pub);

        // EncryptData answers Base64; the text mixes ASCII and CJK to check that it is encoded as
        // UTF-8.
        File.WriteAllBytes(cipher, Convert.FromBase64String(RSAFromPkcs8.EncryptData("hash和password", File.ReadAllText(pub), "UTF-8")));
        // Decrypting with PKCS#1 v1.5 padding proves EncryptData pads the same way.
        OpenSsl("pkeyutl -decrypt -inkey " + key + " -pkeyopt rsa_padding_mode:pkcs1 -in " + cipher + " -out " + plain);

        Assert.Equal("hash和password", File.ReadAllText(plain));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void UrlEncodeEscapesInUpperCase()
    {
        // Hex is upper case, '/', '=' and '+' are escaped, and 和 is sent as its three UTF-8 bytes.
        Assert.Equal("a%2Fb%3D%2B%E5%92%8C", Login.UrlEncode("a/b=+和"));
    }
}
