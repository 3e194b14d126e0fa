/* Stands in for Pixie.dll, the native Pixie licensing library (PixieCommandA). It holds no product, user, feature or
   key and refuses every command: nothing is registered, activated, unlocked, exchanged or granted as a trial. */
#include <string.h>

enum { ErrorBadProduct = 27, ErrorFeatureNotFound = 30, ErrorKeyNotValid = 35, ErrorBadCommand = 37, ErrorNotRegistered = 50 };

int PixieCommandA(const char *command, const char *param, char *result)
{
    const char *p = param ? param : "";
    if (result) *result = 0;
    if (!command) return ErrorBadCommand;
    if (!strcmp(command, "GETVALUE"))
        return strstr(p, "feature_id=") ? ErrorFeatureNotFound : strstr(p, "product_id=") ? ErrorBadProduct : ErrorNotRegistered;
    if (!strcmp(command, "CHECKFEATURE") || !strcmp(command, "DELFEATURE")) return ErrorFeatureNotFound;
    if (!strcmp(command, "ADDFEATURE") || !strcmp(command, "KEYENTRY") || !strcmp(command, "ADDKEY")) return ErrorKeyNotValid;
    if (!strcmp(command, "REGISTER") || !strcmp(command, "LINK") || !strcmp(command, "STOREDATAENTRY")) return ErrorNotRegistered;
    if (!strcmp(command, "DELPRODUCT")) return ErrorBadProduct;
    return ErrorBadCommand;
}
