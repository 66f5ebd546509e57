/* Stand-in for PelvebexText.dll, the maker's text database, which reads an .ods table; that
   reader is not rebuilt. There is no text table here: TextInit gives a connection when the table
   file exists, no text or option is found (TransText then uses its built-in English), the
   language given to InitTextData or SetTextLang is kept, CheckManifest refuses, and
   ModTextString applies the format flags of src/TransText/Trans_Text.cs to the text it is
   given. Strings are UTF-16. */
#include <stdio.h>
#include <unistd.h>
#include <wctype.h>
#include "winpath.h"

static int language;

unsigned int TextInit(const uint16_t *ods_path)
{
    char path[4096];
    wide_path(path, sizeof path, ods_path);
    return access(path, R_OK) == 0 ? 1 : 0;
}

int TextClose(unsigned int connection) { return 0; }
int SetOffsets(unsigned int connection, int cat_offset, int mat_offset) { return 0; }
int CheckManifest(unsigned int connection, const uint16_t *password) { return 0; }
int InitTextData(unsigned int connection, int lang, int default_lang, const int *ranges, const uint16_t *tables) { language = lang; return 0; }
int GetLangOption(unsigned int connection, const uint16_t *table, const uint16_t *param) { return 0; }
int GetTextString(unsigned int connection, int id, uint16_t *text, int text_max) { return 0; }
int GetSystemString(unsigned int connection, int lang, unsigned int id, uint16_t *text, int text_max) { return 0; }
int SetTextLang(unsigned int connection, int lang) { language = lang; return 1; }
int TextLang(unsigned int connection) { return language; }
void SetWrapCount(unsigned int connection, int chars) { }

/* Applies the CAP_, SFX_ and PFX_AMPERSAND flags of the ID to the text; returns its length. */
int ModTextString(int text_id, uint16_t *text, int chars)
{
    static const char *suffix[8] = { "", ":", "...", "-", "?", "!", ".", "\n" };
    unsigned int flags = (unsigned int)text_id, cap = flags & 0xC0000000;
    int len = 0;
    while (len < chars && text[len])
        len++;
    for (int i = 0; i < len; i++) {
        if (cap == 0x40000000 || (cap == 0xC0000000 && i == 0))
            text[i] = towupper(text[i]);
        else if (cap == 0x80000000 || cap == 0xC0000000)
            text[i] = towlower(text[i]);
    }
    if ((flags & 0x04000000) && len < chars) {
        for (int i = len; i > 0; i--)
            text[i] = text[i - 1];
        text[0] = '&';
        len++;
    }
    for (const char *s = suffix[(flags & 0x38000000) >> 27]; *s && len < chars; s++)
        text[len++] = *s;
    text[len] = 0;
    return len;
}
