/*
 * Stand-in for the maker's peer-check libraries wgutils.dll / wgutils64.dll (check32, check64,
 * getInfo32, getInfo64; Cdecl), which the agent calls for its "list info" / "list UI" peer check.
 * Built twice from this file, as bin/libwgutils.so and bin/libwgutils64.so, so that Mono finds it
 * for both DllImport names. The check stays in force: this stand-in ALWAYS refuses. The check returns
 * 0 when the peer passes (the agent's checkListInfo(...) == 0), so here it returns 1; getInfo gives
 * no connect info (returns 1 and leaves both buffers as they are).
 */

int check32(char *str1, char *str2) { (void)str1; (void)str2; return 1; }
int check64(char *str1, char *str2) { (void)str1; (void)str2; return 1; }
int getInfo32(char *str1, char *str2) { (void)str1; (void)str2; return 1; }
int getInfo64(char *str1, char *str2) { (void)str1; (void)str2; return 1; }
