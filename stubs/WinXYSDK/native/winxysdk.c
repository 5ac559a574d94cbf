/* Stands in for the native engine WinXYSDK.dll's plain C exports that the code calls (built as libWinXYSDK.so,
 * which Mono loads for "WinXYSDK.dll"). The engine's secret signing key is not known: the signature here is
 * SHA-256 over the uri bytes then the data bytes. The password "protection" is a plain reversible transform
 * (each byte XOR 0x5A): the stand-in does not really protect anything. */
#include <openssl/evp.h>

void getSHA256Signature(const unsigned char* uri, int uriLen, const unsigned char* data, int dataLen, unsigned char* sig)
{
    EVP_MD_CTX* ctx = EVP_MD_CTX_new();
    EVP_DigestInit_ex(ctx, EVP_sha256(), 0);
    EVP_DigestUpdate(ctx, uri, uriLen);
    if (data != 0 && dataLen > 0)
        EVP_DigestUpdate(ctx, data, dataLen);
    EVP_DigestFinal_ex(ctx, sig, 0);
    EVP_MD_CTX_free(ctx);
}

static int xorBytes(const unsigned char* in, int len, unsigned char* out)
{
    for (int i = 0; i < len; i++)
        out[i] = in[i] ^ 0x5A;
    return len;
}

int protectPassword(const unsigned char* plain, int len, unsigned char* output)
{
    return xorBytes(plain, len, output);
}

int unprotectPassword(const unsigned char* encrypted, int len, unsigned char* output)
{
    return xorBytes(encrypted, len, output);
}

void setup_crash_handler(const void* appPath)
{
}
