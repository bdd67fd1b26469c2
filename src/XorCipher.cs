/*
 * A SymmetricAlgorithm that is its own ICryptoTransform: CreateEncryptor and CreateDecryptor both
 * store the key and IV on the instance and return it, so both directions run the same byte-wise
 * XOR. For each input position, the IV byte at that position modulo the IV length picks a key byte
 * modulo the key length.
 */
using System;
using System.Security.Cryptography;

#nullable disable
internal sealed class XorCipher : SymmetricAlgorithm, ICryptoTransform, IDisposable
{
  public XorCipher()
  {
    this.LegalKeySizesValue = new KeySizes[1]
    {
      new KeySizes(128 /*0x80*/, 128 /*0x80*/, 0)
    };
    this.KeySize = 128 /*0x80*/;
    this.LegalBlockSizesValue = new KeySizes[1]
    {
      new KeySizes(128 /*0x80*/, 128 /*0x80*/, 0)
    };
    this.BlockSize = 128 /*0x80*/;
  }

  public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
  {
    // The Key and IV setters of SymmetricAlgorithm check sizes against the 128-bit limits set in
    // the constructor, so each must be 16 bytes.
    this.Key = rgbKey;
    this.IV = rgbIV;
    return this;
  }

  public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
  {
    this.Key = rgbKey;
    this.IV = rgbIV;
    return this;
  }

  public override void GenerateIV()
  {
    byte[] bytes = new byte[16 /*0x10*/];
    RandomNumberGenerator.Fill(bytes);
    this.IV = bytes;
  }

  public override void GenerateKey()
  {
    byte[] bytes = new byte[16 /*0x10*/];
    RandomNumberGenerator.Fill(bytes);
    this.Key = bytes;
  }

  public int TransformBlock(
    byte[] inputBuffer,
    int inputOffset,
    int inputCount,
    byte[] outputBuffer,
    int outputOffset)
  {
    int keyLength = this.Key.Length;
    for (int index = 0; index < inputCount; ++index)
    {
      int ivLength = this.IV.Length;
      // Example: with a 16-byte key and IV, byte 20 uses IV[4]; if IV[4] is 37, it is XORed with
      // Key[5].
      int keyIndex = this.IV[index % ivLength];
      outputBuffer[index + outputOffset] = (byte) (inputBuffer[index + inputOffset] ^ this.Key[keyIndex % keyLength]);
    }
    return inputCount;
  }

  public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
  {
    byte[] outputBuffer = new byte[inputCount];
    this.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, 0);
    return outputBuffer;
  }

  /// <summary>
  /// TransformBlock keeps no state between calls, so one instance can be reused and can take any
  /// byte count at once.
  /// </summary>
  public bool CanReuseTransform => true;

  public bool CanTransformMultipleBlocks => true;

  public int InputBlockSize => 16 /*0x10*/;

  public int OutputBlockSize => 16 /*0x10*/;
}
