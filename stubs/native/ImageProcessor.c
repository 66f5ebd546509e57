/* Small working replacement for ImageProcessor.dll: finds a template image in a snapshot image
   (the least mean absolute grey difference over every placement) and draws registration-mark
   templates. Debian's stb library reads and writes the image files. The paths arrive as
   NUL-terminated UTF-16 arrays. */
#include <limits.h>
#include <math.h>
#include <stdlib.h>
#include <stb/stb_image.h>
#include <stb/stb_image_write.h>
#include "winpath.h"

/* Writes the template's offset from the snapshot's centre (the found centre is the centre less
   the offset) and the mean absolute grey difference per pixel, 0 to 255, lower is better. */
static int match_template(const uint16_t *template_file, const uint16_t *source_file, int *offset)
{
    char template_path[4096], source_path[4096];
    int tw, th, sw, sh, channels;
    wide_path(template_path, sizeof template_path, template_file);
    wide_path(source_path, sizeof source_path, source_file);
    unsigned char *t = stbi_load(template_path, &tw, &th, &channels, 1);
    unsigned char *s = stbi_load(source_path, &sw, &sh, &channels, 1);
    int ok = t && s && tw <= sw && th <= sh;
    if (ok) {
        long best = LONG_MAX;
        int best_x = 0, best_y = 0;
        for (int y = 0; y + th <= sh; y++)
            for (int x = 0; x + tw <= sw; x++) {
                long sum = 0;
                for (int j = 0; j < th && sum < best; j++) {
                    const unsigned char *row = s + (long)(y + j) * sw + x, *trow = t + (long)j * tw;
                    int row_sum = 0;
                    for (int i = 0; i < tw; i++)
                        row_sum += abs(row[i] - trow[i]);
                    sum += row_sum;
                }
                if (sum < best) {
                    best = sum;
                    best_x = x;
                    best_y = y;
                }
            }
        offset[0] = sw / 2 - (best_x + tw / 2);
        offset[1] = sh / 2 - (best_y + th / 2);
        offset[2] = (int)(best / ((long)tw * th));
    }
    stbi_image_free(t);
    stbi_image_free(s);
    return ok;
}

int FindFiducial(const uint16_t *template_file, const uint16_t *source_file, int *offset, const int *fid_dimension, const int *pix_dimension, int fid_type)
{
    return match_template(template_file, source_file, offset);
}

int MatchFiducial(const uint16_t *template_file, const uint16_t *source_file, int *offset)
{
    return match_template(template_file, source_file, offset);
}

int FastMatch(const uint16_t *template_file, const uint16_t *source_file, int *offset)
{
    return match_template(template_file, source_file, offset);
}

/* Draws mark type 0 to 7 (solid circle, circle, target, cross; 4 to 7 the same, light on a dark
   background) at FidDimension machine units, PixDimension / 1000 units a pixel, as a BMP. */
int GenerateFidTemplate(const uint16_t *template_file, const uint16_t *source_file, const int *fid_dimension, const int *pix_dimension, int fid_type)
{
    char path[4096];
    wide_path(path, sizeof path, template_file);
    if (fid_type < 0 || fid_type > 7 || pix_dimension[0] <= 0 || pix_dimension[1] <= 0)
        return 0;
    int w = fid_dimension[0] * 1000 / pix_dimension[0], h = fid_dimension[1] * 1000 / pix_dimension[1];
    if (w <= 0 || h <= 0)
        return 0;
    unsigned char mark = fid_type > 3 ? 255 : 0, ground = 255 - mark;
    unsigned char *pixels = malloc((size_t)w * h);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            double dx = (x + 0.5) / w * 2 - 1, dy = (y + 0.5) / h * 2 - 1, r = sqrt(dx * dx + dy * dy);
            int on;
            switch (fid_type % 4) {
            case 0: on = r <= 1; break;
            case 1: on = r <= 1 && r >= 0.8; break;
            case 2: on = (r <= 1 && r >= 0.8) || r <= 0.3; break;
            default: on = fabs(dx) <= 0.1 || fabs(dy) <= 0.1; break;
            }
            pixels[y * w + x] = on ? mark : ground;
        }
    int ok = stbi_write_bmp(path, w, h, 1, pixels);
    free(pixels);
    return ok != 0;
}
