/*
 * A static constructor fills five public string fields once, before any is first read, each from
 * gvxbl.ryyag called with a fixed integer.
 */
using DraroTec.ManagementEndpoint;
using RoyalCommon.Server.DraroTec;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    class ResourceStrings
    {
		public static string String1;
		public static string String2;
		public static string String3;
		public static string String4;
		public static string String5;
        static ResourceStrings()
        {
			String1=gvxbl.ryyag(10645);
// Each integer is built in two steps; here -39632 + 51267 gives 11635.
int key = -39632;
key += 51267;
String2=gvxbl.ryyag(key);
key = -36103;
key += 47820;
String3=gvxbl.ryyag(key);
key = -47145;
key += 58467;
String4=gvxbl.ryyag(key);
key = 52406;
key -= 40982;
String5=gvxbl.ryyag(key);
		}
	}
    
}
