using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class DSACryptoTranform : SymmetricAlgorithm, ICryptoTransform, IDisposable
    {
        public DSACryptoTranform() : base()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            KeySize = 128;

            LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            BlockSize = 128;
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            byte[] currentKey = Key;
            key.CopyTo(currentKey, 0);
            Key = currentKey;
            byte[] currentIV = IV;
            iv.CopyTo(currentIV, 0);
            IV = currentIV;

            return this;
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            byte[] currentKey = Key;
            key.CopyTo(currentKey, 0);
            Key = currentKey;
            byte[] currentIV = IV;
            iv.CopyTo(currentIV, 0);
            IV = currentIV;

            return this;
        }

        public override void GenerateIV()
        {
            byte[] newIV = new byte[16];
            RandomNumberGenerator.Fill(newIV);
            IV = (newIV);
        }

        public override void GenerateKey()
        {
            byte[] newKey = new byte[16];
            RandomNumberGenerator.Fill(newKey);
            Key = (newKey);
        }
        public int TransformBlock(
            byte[] inputBuffer,
            int inputOffset,
            int inputCount,
            byte[] outputBuffer,
            int outputOffset)
        {
            int len = Key.Length;
            int IVLength = IV.Length;

            for (int i = 0; i < inputCount; i++)
            {
                int IVIndex = IV[i % IVLength];

                outputBuffer[i + outputOffset] = (byte)(inputBuffer[i + inputOffset] ^
                                                                    Key[IVIndex % len]);
            }
            return inputCount;
        }

        public byte[] TransformFinalBlock(
            byte[] inputBuffer,
            int inputOffset,
            int inputCount)
        {
            byte[] outputBuffer = new byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

            return outputBuffer;
        }

        public bool CanReuseTransform
        {
            get
            {
                return true;
            }
        }

        public bool CanTransformMultipleBlocks
        {
            get
            {
                return true;
            }
        }

        public int InputBlockSize
        {
            get
            {
                return 16;
            }
        }

        public int OutputBlockSize
        {
            get
            {
                return 16;
            }
        }
    }
}
