/// <summary>
/// Key suffixes; fields aren't readonly, so reassigning one changes every later key.
/// </summary>
internal class cstr
{
   public cstr()
   {
   }

   //suffixes
   public static string sfVal = ".val";
   public static string sfType = ".type";
   public static string sfCnt = ".count";
   public static string sfDnt = ".dnt";
   public static string sfOther = "<unreadable>";
}
