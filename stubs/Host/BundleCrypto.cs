// Stand-in for the app's scene-bundle ciphers, doing real work: AES (kind 2: AES-256, ECB, PKCS7; the key is the
// key text's UTF-8 bytes, cut or zero-padded to 32) and EncryptionStream (kind 3: a file stream XOR-ed with a
// 128-bit key, the MD5 of the seed; the same stream encrypts on write and decrypts on read), StreamEncryption.shift.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static partial class AES
{
    public static byte[] AESDecrypt(byte[] data, string key)
    {
        var k = new byte[32];
        var b = Encoding.UTF8.GetBytes(key ?? "");
        Array.Copy(b, k, Math.Min(32, b.Length));
        using var aes = Aes.Create();
        aes.Key = k;
        return aes.DecryptEcb(data, PaddingMode.PKCS7);
    }
}

public static partial class StreamEncryption { public static uint shift = 128; }

public partial class EncryptionStream : Stream
{
    readonly FileStream file;
    readonly byte[] key;
    public EncryptionStream(string path, FileMode mode, FileAccess access, uint seed)
    {
        file = new FileStream(path, mode, access);
        key = MD5.HashData(BitConverter.GetBytes(seed));
    }
    void Xor(byte[] buffer, int offset, int count, long at)
    {
        for (int i = 0; i < count; i++) buffer[offset + i] ^= key[(at + i) % key.Length];
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        long at = file.Position;
        int n = file.Read(buffer, offset, count);
        Xor(buffer, offset, n, at);
        return n;
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
        var copy = new byte[count];
        Array.Copy(buffer, offset, copy, 0, count);
        Xor(copy, 0, count, file.Position);
        file.Write(copy, 0, count);
    }
    public override bool CanRead => file.CanRead;
    public override bool CanSeek => file.CanSeek;
    public override bool CanWrite => file.CanWrite;
    public override long Length => file.Length;
    public override long Position { get => file.Position; set => file.Position = value; }
    public override void Flush() => file.Flush();
    public override long Seek(long offset, SeekOrigin origin) => file.Seek(offset, origin);
    public override void SetLength(long value) => file.SetLength(value);
    protected override void Dispose(bool disposing) { if (disposing) file.Dispose(); base.Dispose(disposing); }
}
