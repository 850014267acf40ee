// CryptoExtension: makes a new key pair and a self-signed certificate, and hands them back as
// PKCS#12 bytes protected by a password. Strings come in as UTF-16, as the managed side sends them.

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/pkcs12.h>
#include <openssl/rand.h>
#include <openssl/x509.h>

#define S_OK 0x00000000u
#define E_FAIL 0x80004005u
#define E_OUTOFMEMORY 0x8007000Eu
#define E_INVALIDARG 0x80070057u

#define KeyBits 2048
#define ValidDays 365

static char *ToUtf8(const uint16_t *text)
{
    size_t length = 0;

    while (text[length] != 0)
    {
        length++;
    }

    unsigned char *result = malloc(length * 3 + 1);

    if (result == NULL)
    {
        return NULL;
    }

    unsigned char *out = result;

    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];

        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }

        if (c < 0x80)
        {
            *out++ = (unsigned char)c;
        }
        else if (c < 0x800)
        {
            *out++ = 0xC0 | (c >> 6);
            *out++ = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            *out++ = 0xE0 | (c >> 12);
            *out++ = 0x80 | ((c >> 6) & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
        else
        {
            *out++ = 0xF0 | (c >> 18);
            *out++ = 0x80 | ((c >> 12) & 0x3F);
            *out++ = 0x80 | ((c >> 6) & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
    }

    *out = 0;
    return (char *)result;
}

static int SetUpCertificate(X509 *certificate, EVP_PKEY *key, const char *subject)
{
    uint64_t serial = 0;
    X509_NAME *name = X509_get_subject_name(certificate);

    // The subject is set as it is given: a UTF8String, not held to the usual 64 characters of a CN.
    return RAND_bytes((unsigned char *)&serial, sizeof(serial)) == 1
        && X509_set_version(certificate, 2)
        && ASN1_INTEGER_set_uint64(X509_get_serialNumber(certificate), (serial >> 1) | 1)
        && X509_gmtime_adj(X509_getm_notBefore(certificate), 0)
        && X509_gmtime_adj(X509_getm_notAfter(certificate), 60L * 60 * 24 * ValidDays)
        && X509_NAME_add_entry_by_txt(name, "CN", V_ASN1_UTF8STRING, (const unsigned char *)subject, -1, -1, 0)
        && X509_set_issuer_name(certificate, name)
        && X509_set_pubkey(certificate, key)
        && X509_sign(certificate, key, EVP_sha256()) > 0;
}

uint32_t CreateSelfSignedCertificate(
    const uint16_t *keyStoreName,
    const uint16_t *subjectName,
    const uint16_t *password,
    unsigned char **certificateData,
    uint32_t *size)
{
    if (keyStoreName == NULL || subjectName == NULL || password == NULL || certificateData == NULL || size == NULL)
    {
        return E_INVALIDARG;
    }

    *certificateData = NULL;
    *size = 0;

    uint32_t result = E_FAIL;
    char *friendlyName = ToUtf8(keyStoreName);
    char *subject = ToUtf8(subjectName);
    char *pass = ToUtf8(password);
    EVP_PKEY *key = NULL;
    X509 *certificate = NULL;
    PKCS12 *store = NULL;

    if (friendlyName == NULL || subject == NULL || pass == NULL)
    {
        result = E_OUTOFMEMORY;
        goto done;
    }

    key = EVP_RSA_gen(KeyBits);
    certificate = X509_new();

    if (key == NULL || certificate == NULL || !SetUpCertificate(certificate, key, subject))
    {
        goto done;
    }

    store = PKCS12_create(pass, friendlyName, key, certificate, NULL, 0, 0, 0, 0, 0);
    int length = store == NULL ? 0 : i2d_PKCS12(store, NULL);

    if (length <= 0)
    {
        goto done;
    }

    unsigned char *buffer = malloc(length);

    if (buffer == NULL)
    {
        result = E_OUTOFMEMORY;
        goto done;
    }

    unsigned char *cursor = buffer;
    i2d_PKCS12(store, &cursor);

    *certificateData = buffer;
    *size = (uint32_t)length;
    result = S_OK;

done:
    if (result != S_OK)
    {
        ERR_clear_error();
    }

    PKCS12_free(store);
    X509_free(certificate);
    EVP_PKEY_free(key);

    if (pass != NULL)
    {
        OPENSSL_cleanse(pass, strlen(pass));
    }

    free(pass);
    free(subject);
    free(friendlyName);
    return result;
}
