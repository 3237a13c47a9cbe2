// Stand-in for SymmetricCipher. The owner keeps the strings it guards hidden, so this stand-in is
// no cipher: Decrypt writes nothing and the output stays zeroed, which decodes as empty text.
namespace Devart.Cryptography
{
  public class SymmetricCipher
  {
    public byte[] Key { get; set; }

    public void Decrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, byte[] iv) { }
  }
}
