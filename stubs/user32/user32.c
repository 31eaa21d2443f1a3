/* Stand-in for the Windows user32 library: only the calls that the parts import.
   Built into libuser32.so, which Mono loads for DllImport("user32.dll"). */
#include <stdint.h>

#define MAPVK_VK_TO_CHAR 2

/* US keyboard layout: the unshifted character of a virtual key, 0 when it has none. */
static unsigned int vk_to_char(unsigned int vk)
{
    if ((vk >= '0' && vk <= '9') || (vk >= 'A' && vk <= 'Z'))
        return vk;
    if (vk >= 0x60 && vk <= 0x69) /* numpad digits */
        return '0' + (vk - 0x60);
    switch (vk)
    {
    case 0x08: return '\b';
    case 0x09: return '\t';
    case 0x0D: return '\r';
    case 0x1B: return 0x1B;
    case 0x20: return ' ';
    case 0x6A: return '*';
    case 0x6B: return '+';
    case 0x6D: return '-';
    case 0x6E: return '.';
    case 0x6F: return '/';
    case 0xBA: return ';';
    case 0xBB: return '=';
    case 0xBC: return ',';
    case 0xBD: return '-';
    case 0xBE: return '.';
    case 0xBF: return '/';
    case 0xC0: return '`';
    case 0xDB: return '[';
    case 0xDC: return '\\';
    case 0xDD: return ']';
    case 0xDE: return '\'';
    default: return 0;
    }
}

int MapVirtualKey(unsigned int uCode, unsigned int uMapType)
{
    if (uMapType == MAPVK_VK_TO_CHAR)
        return (int)vk_to_char(uCode);
    return 0;
}

/* No window manager here: every window is top-level. */
intptr_t GetParent(intptr_t hWnd)
{
    (void)hWnd;
    return 0;
}
