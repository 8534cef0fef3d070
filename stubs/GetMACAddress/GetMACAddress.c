/* Stand-in for the native GetMACAddress plug-in that MelbeTix.Utils calls, which is not here:
   GetPrimaryMACAddress() gives the MAC of this machine's first non-loopback interface, in the
   order that Linux lists them under /sys/class/net, its first octet in the highest of the 48 bits;
   0 when there is none. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>

#define IFF_LOOPBACK 0x8

unsigned long long GetPrimaryMACAddress(void) {
	struct dirent **names;
	unsigned long long mac = 0;
	int count = scandir("/sys/class/net", &names, NULL, alphasort);
	for (int i = 0; i < count; i++) {
		char path[512];
		unsigned int flags = IFF_LOOPBACK, octet[6];
		snprintf(path, sizeof path, "/sys/class/net/%s/flags", names[i]->d_name);
		FILE *file = fopen(path, "r");
		if (file) {
			if (fscanf(file, "%x", &flags) != 1) flags = IFF_LOOPBACK;
			fclose(file);
		}
		snprintf(path, sizeof path, "/sys/class/net/%s/address", names[i]->d_name);
		file = mac || (flags & IFF_LOOPBACK) ? NULL : fopen(path, "r");
		if (file) {
			if (fscanf(file, "%x:%x:%x:%x:%x:%x", &octet[0], &octet[1], &octet[2], &octet[3], &octet[4], &octet[5]) == 6) {
				for (int k = 0; k < 6; k++) mac = (mac << 8) | octet[k];
			}
			fclose(file);
		}
		free(names[i]);
	}
	if (count >= 0) free(names);
	return mac;
}
