using System;
using System.Security.Cryptography;

internal sealed class XorCipher: System.Security.Cryptography.SymmetricAlgorithm, System.Security.Cryptography.ICryptoTransform
{
    public XorCipher()
    {LegalKeySizesValue=new System.Security.Cryptography.KeySizes[] {new System.Security.Cryptography.KeySizes(128, 128, 0)};
        LegalBlockSizesValue=new System.Security.Cryptography.KeySizes[] {new System.Security.Cryptography.KeySizes(128, 128, 0)};
        KeySize=128;
        BlockSize=128;
    }

    public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {Key=key;
        IV=iv;
        return this;
    }
    public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {Key=key;
        IV=iv;
        return this;
    }
    public override void GenerateIV()
    {byte[] bytes=new byte[16];
        RandomNumberGenerator.Fill(bytes);
        IV=bytes;
    }
    public override void GenerateKey()
    {byte[] bytes=new byte[16];
        RandomNumberGenerator.Fill(bytes);
        Key=bytes;
    }
    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {int keyLength=Key.Length;
        int ivLength=IV.Length;
        for(int i=0; i < inputCount; i++)
        {int index=IV[i % ivLength];
            outputBuffer[i + outputOffset]=(byte)(inputBuffer[i + inputOffset] ^ Key[index % keyLength]);
        }

        return inputCount;
    }
    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {byte[] result=new byte[inputCount];
        TransformBlock(inputBuffer, inputOffset, inputCount, result, 0);
        return result;
    }
    public bool CanReuseTransform
    {get
        {return true;
        }}

    public bool CanTransformMultipleBlocks
    {get
        {return true;
        }}

    public int InputBlockSize
    {get
        {return 16;
        }}

    public int OutputBlockSize
    {get
        {return 16;
        }}
}
