/*
 * Shows one of several fixed messages in a message box owned by a caller-supplied window. The
 * constructor stores the owner, a message number and an optional extra string. Show picks a byte
 * table by number, turns it into text with StringCipher.DecryptString, fills that text's
 * placeholders with string.Format using a fixed name literal and/or the extra string, and displays
 * it. A static flag shared by all instances, tested and set under a lock, keeps a second message
 * from being shown while one is on screen.
 */
using System.Security.Cryptography;
using System.Runtime;
using System.Windows.Forms;
using Devart.Common;

namespace Devart.Data.Oracle.Design
{
  internal class ProductMessage
  {
    #region Private members
    /// <summary>
    /// Static, so it is shared by every instance; it is true from the moment Show claims it until
    /// the message box closes.
    /// </summary>
    private static bool shown;

    /// <summary>
    /// Cast to IWin32Window in Show and used as the message box owner; a value of any other
    /// non-null type makes that cast throw.
    /// </summary>
    private object context;
    /// <summary>
    /// Values 1 to 9 select a specific text; any other value, including 0 and negatives, falls to
    /// the default branch.
    /// </summary>
    private int type;
    /// <summary>
    /// Read only by cases 2, 6, 7 and 8; a null passed to string.Format is written as an empty
    /// string.
    /// </summary>
    private string str;
    #endregion Private members

    #region Public methods
    public ProductMessage(object context, int type, string str)
    {
      this.context = context;
      this.type = type;
      this.str = str;
    }

    public void Show()
    {
      // Test and set happen together under the lock, so two threads cannot both pass; a caller
      // that finds the flag set returns without showing anything.
      lock (typeof(ProductMessage))
      {
        if (shown)
          return;
        shown = true;
      }

      string msg;
      switch (type)
      {
        // One placeholder, filled with the fixed name literal.
        case 1:
          msg = StringCipher.DecryptString(new byte[] {236, 234, 44, 83, 224, 143, 74, 233, 194, 156, 230, 139, 26, 193, 161, 119, 
            0, 184, 241, 45, 195, 128, 98, 19, 94, 4, 253, 121, 37, 224, 78, 162, 80, 30, 133, 72, 136, 96, 118, 250, 216, 
            106, 33, 86, 98, 6, 157, 224, 249, 58, 105, 186, 23, 113, 239, 79, 55, 192, 88, 62, 205, 182, 28, 190, 36, 
            80, 50, 160, 23, 180, 206, 19, 149, 20, 168, 154, 26, 101, 45, 134, 134, 54, 87, 162, 243, 92, 124, 247, 88, 
            132, 45, 33, 188, 32, 225, 67, 131, 165, 60, 202, 0, 9, 182, 248, 41, 190, 129, 225, 217, 246, 244, 90, 82, 
            89, 194, 240, 197, 245, 108, 219});
          msg = string.Format(msg, "dotConnect for Oracle");
          break;
        case 2:
          // A null str selects a different text: with str, str fills {0} and the name fills {1};
          // without it, only the name fills {0}.
          if (str != null)
          {
            msg = StringCipher.DecryptString(new byte[] {124, 58, 201, 65, 106, 139, 218, 56, 213, 134, 235, 30, 55, 87, 201, 22, 84,
              101, 209, 112, 170, 138, 180, 34, 187, 75, 132, 151, 122, 215, 107, 176, 239, 1, 192, 239, 63, 241, 171, 
              159, 119, 40, 52, 139, 128, 62, 167, 45, 169, 55, 35, 23, 39, 173, 160, 62, 150, 172, 119, 157, 141, 111, 
              79, 115, 215, 44, 87, 166, 181, 158, 251, 11, 151, 172, 102, 14, 187, 152, 230, 179, 162, 189, 48, 161,
              111, 32, 124, 45, 243, 18, 247, 121, 212, 165, 204, 88, 174, 196, 22, 201, 226, 180, 81, 51, 198, 92, 119, 
              204, 187, 195, 162, 172, 39, 14, 245, 59, 203, 161, 13, 50, 190, 15, 135, 151, 214, 152, 208, 206, 70, 34, 
              168, 131, 204, 245, 233, 15});
            msg = string.Format(msg, str, "dotConnect for Oracle");
          }
          else
          {
            msg = StringCipher.DecryptString(new byte[] {236, 234, 44, 83, 224, 143, 74, 233, 188, 167, 108, 219, 26, 181, 174, 169, 
              97, 203, 151, 72, 173, 114, 229, 43, 180, 160, 232, 201, 63, 173, 106, 92, 192, 133, 232, 211, 184, 132, 88, 
              140, 150, 28, 235, 103, 10, 93, 83, 181, 228, 138, 104, 150, 221, 79, 3, 82, 50, 84, 11, 114, 43, 85, 9, 175, 
              217, 36, 76, 236, 90, 183, 1, 167, 206, 45, 159, 73, 117, 237, 49, 33, 193, 119, 50, 47, 125, 90, 58, 235, 115,
              161, 49, 3, 118, 89, 9, 219, 222, 204, 133, 181, 26, 166, 231, 103, 254, 79, 88, 234, 213, 184, 49, 98,
              103, 33, 240, 6, 229, 118, 30, 147});
            msg = string.Format(msg, "dotConnect for Oracle");
          }        
          break; 
        // The single argument here is a fixed string literal, not the name literal the other cases
        // pass.
        case 3:
          msg = StringCipher.DecryptString(new byte[] {222, 222, 179, 98, 40, 125, 210, 6, 38, 147, 237, 4, 202, 205, 22, 99, 149, 
            205, 68, 115, 161, 134, 5, 67, 181, 52, 198, 172, 244, 208, 20, 128, 10, 195, 59, 216, 227, 136, 7, 163, 
            237, 162, 68, 59, 173, 10, 96, 170, 243, 98, 119, 5, 221, 155, 103, 195, 248, 81, 96, 140, 71, 147, 129,
            128, 172, 146, 232, 60, 75, 49, 0, 27, 141, 42, 219, 164, 84, 188, 32, 61, 161, 146, 243, 251, 76, 42, 46, 156,
            21, 115, 232, 228, 254, 68, 55, 139, 223, 100, 48, 133, 181, 233, 171, 36});
          msg = string.Format(msg, "www.vendor.example/dotconnect/oracle/ordering.html");
          break;
        // No string.Format call, so the text is shown exactly as DecryptString returns it.
        case 4:
          msg = StringCipher.DecryptString(new byte[] {165, 206, 212, 58, 204, 199, 87, 91, 109, 176, 182, 21, 135, 247, 132, 182,
            62, 223, 93, 89, 147, 149, 79, 134, 251, 212, 212, 54, 53, 91, 240, 89, 53, 45, 117, 123, 32, 182, 250, 
            176, 157, 187, 99, 107, 155, 145, 73, 190, 191, 131, 54, 172, 10, 37, 64, 116, 185, 97, 194, 145, 62, 242, 
            208, 191, 1, 18, 160, 84, 185, 19, 43, 229, 184, 36, 152, 124, 246, 156, 79, 38});
          break;
        // One placeholder, filled with the name literal.
        case 5:    
          msg = StringCipher.DecryptString(new byte[] {249, 134, 58, 180, 201, 75, 57, 177, 123, 197, 159, 37, 141, 60, 253, 236, 
            111, 207, 199, 156, 252, 113, 137, 146, 99, 236, 229, 61, 69, 80, 213, 9, 151, 187, 189, 20, 173, 68, 202, 
            55, 67, 179, 251, 70, 196, 30, 241, 233, 193, 227, 122, 140, 253, 204, 2, 215, 97, 251, 46, 51, 158, 170, 254, 
            146, 65, 87, 84, 118, 147, 110, 251, 229, 85, 121, 128, 215, 71, 208, 91, 44, 9, 93, 27, 2, 153, 215, 108, 88,
            77, 217, 135, 251, 124, 101, 118, 142, 171, 180, 141, 198, 62, 145, 200, 184});
          msg = string.Format(msg, "dotConnect for Oracle");
          break;
        // The argument order is reversed from cases 7 and 8: the name fills {0} and str fills {1}.
        case 6:
          msg = StringCipher.DecryptString(new byte[] {136, 95, 53, 189, 177, 177, 211, 206, 208, 234, 12, 226, 158, 17, 104, 58, 
            143, 87, 130, 197, 133, 115, 132, 78, 158, 122, 232, 80, 4, 178, 84, 185, 17, 225, 21, 29, 170, 58, 159, 132, 
            151, 65, 153, 142, 139, 228, 79, 192, 191, 92, 57, 174, 200, 27, 55, 194, 155, 40, 182, 187, 249, 202, 33, 
            215, 222, 133, 107, 83, 237, 229, 82, 128, 117, 100, 42, 151, 95, 18, 124, 36, 231, 20, 121, 156, 52, 190, 
            232, 131, 55, 177, 68, 193, 199, 88, 252, 121, 64, 56, 255, 220, 23, 188, 51, 155, 25, 79, 128, 122, 179, 
            208, 31, 35, 198, 246, 90, 185, 58, 227, 61, 119, 74, 171, 92, 77, 212, 203, 69, 243});
          msg = string.Format(msg, "dotConnect for Oracle", str);
          break;
        // str fills {0} and the name literal fills {1}.
        case 7:
          msg = StringCipher.DecryptString(new byte[] {35, 246, 91, 105, 0, 203, 161, 36, 174, 63, 40, 179, 230, 57, 196, 138, 245, 
            144, 216, 25, 129, 104, 131, 78, 4, 18, 209, 26, 103, 248, 244, 55, 13, 46, 187, 135, 212, 208, 11, 66, 92, 
            165, 226, 56, 92, 208, 24, 67, 187, 128, 173, 120, 90, 23, 98, 68, 0, 85, 11, 219, 73, 99, 64, 132, 37, 46, 223, 
            74, 234, 107, 59, 66, 45, 16, 71, 231, 1, 0, 142, 116, 2, 134, 113, 14, 180, 247, 180, 248});
          msg = string.Format(msg, str, "dotConnect for Oracle");
          break;
        // Same argument order as case 7: str first, then the name literal.
        case 8:
          msg = StringCipher.DecryptString(new byte[] {180, 129, 154, 195, 244, 216, 170, 203, 180, 237, 79, 138, 37, 193, 126, 58, 
            165, 154, 129, 79, 114, 156, 114, 214, 139, 0, 111, 34, 254, 223, 30, 198, 158, 239, 47, 89, 84, 32, 210, 112, 
            208, 25, 99, 241, 170, 165, 81, 211, 147, 73, 197, 56, 55, 91, 247, 160, 82, 103, 40, 234, 241, 5, 175, 95, 255,
            63, 216, 64, 77, 126, 88, 13, 9, 103, 116, 10, 72, 147, 103, 235, 118, 40, 13, 25, 68, 157, 251, 112, 222, 133, 
            123, 160, 252, 154, 151, 136, 237, 253, 212, 32, 124, 112, 244, 135, 141, 34, 232, 124, 178, 18, 202, 156, 151,
            139, 37, 124, 241, 18, 179, 107, 9, 244, 239, 69, 249, 255, 9, 147, 71, 56, 186, 234, 117, 116, 120, 209, 143, 
            20, 28, 35, 84, 170, 243, 219});
          msg = string.Format(msg, str, "dotConnect for Oracle");
          break;
        // One placeholder, filled with the name literal.
        case 9:
          msg = StringCipher.DecryptString(new byte[] {31, 202, 82, 100, 41, 193, 88, 64, 88, 165, 22, 170, 244, 230, 35, 177, 173,
            159, 157, 244, 186, 90, 200, 213, 173, 154, 19, 209, 146, 144, 37, 145, 82, 90, 76, 48, 142, 54, 30, 184, 
            23, 90, 71, 80, 17, 228, 230, 216, 135, 191, 200, 49, 99, 58, 188, 226, 60, 87, 202, 85, 115, 25, 181, 45});
          msg = string.Format(msg, "dotConnect for Oracle");
          break;
        // Covers every type outside 1 to 9; the text is shown without formatting.
        default:
          msg = StringCipher.DecryptString(new byte[] {7, 10, 236, 22, 113, 5, 193, 3, 206, 209, 242, 168, 1, 246, 242, 139, 128, 
            53, 67, 83, 204, 111, 245, 15, 150, 62, 240, 240, 72, 246, 97, 21, 83, 32, 55, 52, 170, 254, 85, 62, 86, 202, 
            31, 39, 188, 113, 232, 250, 193, 136, 216, 89, 15, 4, 45, 33, 112, 131, 55, 29, 133, 55, 191, 93, 173, 253, 192, 
            49, 107, 222, 157, 190, 228, 252, 146, 109, 10, 14, 129, 230, 207, 163, 180, 201, 31, 1, 225, 246, 179, 149, 
            185, 176, 131, 29, 56, 63, 106, 44, 217, 203, 224, 141, 7, 16, 144, 108, 212, 130, 243, 32, 4, 187, 122, 61, 
            227, 48, 78, 15, 15, 245, 128, 29, 14, 37, 141, 77, 97, 202, 32, 240, 92, 96, 98, 60, 44, 73, 55, 90, 63, 180,
            142, 167, 27, 167});
          break;        
      }
      // MessageBox.Show blocks until the user dismisses the box, so the flag stays set for the
      // whole time the message is visible.
      MessageBox.Show((IWin32Window)context, msg, "dotConnect for Oracle");
      // Cleared outside the lock once the box closes, so a later call can show a message again. If
      // DecryptString, Format or Show throws, this line is skipped, the flag stays true and later
      // calls return at once.
      shown = false;
    }
    #endregion Public methods
  }
}
