/*
 * Shared constants: challenge and SHA-1 hash byte lengths, a hash key, a log prefix for connection
 * steps, a 35-second read timeout and command words.
 */
namespace UserDefine.Security
{
    class Secret
    {
        public static readonly int CHALLENGE_LENGTH = 16;
        public static readonly int SHA1_HASH_LEN = 20;
        public static readonly byte[] hashKey = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		
		public const string TYPE_CONNECT_PROCESS = "[Connection Process] ";
		public const int READ_TIME_OUT_MILLI_SECONDS = 35000;
		
		public const string STRING_GET = "get";
		public const string STRING_ENCRYPT = "encrypt";
	}
}
