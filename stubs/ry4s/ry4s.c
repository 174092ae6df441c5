/*
 * Stand-in for the Ry4S key library and its USB protection key, for machines without either.
 * It is not the vendor's library and holds none of the answers or algorithms that a key set up
 * for a program carries, so Dongle's licence checks refuse its keys.
 *
 * Build: gcc -shared -fPIC -o libRy4S_X64.so ry4s.c  (Mono loads it for [DllImport("Ry4S_X64.dll")]).
 *
 * The keys plugged in are those in the text file named by the environment variable RY4S_KEYS;
 * no variable or no file means no key. The file is read at RY_FIND and written back after a
 * successful RY_WRITE or RY_DECREASE. Numbers are C literals (0x.. for hex), one item a line:
 *   key HID PASS1 PASS2 USERID
 *   module N WORD FLAG        (N 0..63; FLAG 1 allows RY_DECREASE)
 *   memory OFFSET HEXBYTES    (user memory of 1000 bytes)
 * module and memory lines belong to the key line above them; '#' starts a comment line.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { RY_FIND = 1, RY_FIND_NEXT, RY_OPEN, RY_CLOSE, RY_READ, RY_WRITE, RY_RANDOM, RY_SEED,
       RY_READ_USERID = 10, RY_CHECK_MODULE = 12, RY_CALCULATE1 = 14, RY_DECREASE = 17,
       RY_GET_TIMER_EX = 163, RY_ADJUST_TIMER_EX = 164 };
enum { ERR_SUCCESS = 0, ERR_NO_ROCKEY = 3, ERR_INVALID_ADDR_OR_SIZE = 7, ERR_UNKNOWN_COMMAND = 8,
       ERR_NO_OPEN = 15, ERR_OPEN_OVERFLOW = 16, ERR_NOMORE = 17, ERR_DECREASE = 19,
       ERR_AR_WRONGBEGIN = 22 };

#define MAX_KEYS 16
#define MODULES 64
#define MEMORY 1000

struct key
{
    unsigned int hid, userid;
    unsigned short pass1, pass2;
    unsigned short word[MODULES];
    unsigned char flag[MODULES];
    unsigned char memory[MEMORY];
};

static struct key keys[MAX_KEYS];
static int nkeys;
static unsigned int opened[MAX_KEYS]; /* hardware ID of the key open on handle i + 1, 0 when free */

static void load(void)
{
    const char *path = getenv("RY4S_KEYS");
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[2200], hex[2100];
    long a, b, c;
    unsigned int d;
    nkeys = 0;
    if (!f)
        return;
    memset(keys, 0, sizeof keys);
    while (fgets(line, sizeof line, f))
    {
        struct key *k = nkeys ? &keys[nkeys - 1] : NULL;
        if (sscanf(line, "key %li %li %li %u", &a, &b, &c, &d) == 4 && nkeys < MAX_KEYS)
        {
            k = &keys[nkeys++];
            k->hid = a; k->pass1 = b; k->pass2 = c; k->userid = d;
        }
        else if (k && sscanf(line, "module %li %li %li", &a, &b, &c) == 3 && a >= 0 && a < MODULES)
        {
            k->word[a] = b; k->flag[a] = c;
        }
        else if (k && sscanf(line, "memory %li %2099s", &a, hex) == 2)
        {
            for (b = 0; hex[2 * b] && hex[2 * b + 1] && a >= 0 && a + b < MEMORY; b++)
            {
                sscanf(hex + 2 * b, "%2x", &d);
                k->memory[a + b] = d;
            }
        }
    }
    fclose(f);
}

static void save(void)
{
    const char *path = getenv("RY4S_KEYS");
    FILE *f = path ? fopen(path, "w") : NULL;
    int i, n, j;
    if (!f)
        return;
    for (i = 0; i < nkeys; i++)
    {
        struct key *k = &keys[i];
        fprintf(f, "key 0x%08X 0x%04X 0x%04X %u\n", k->hid, k->pass1, k->pass2, k->userid);
        for (n = 0; n < MODULES; n++)
            if (k->word[n] || k->flag[n])
                fprintf(f, "module %d %u %u\n", n, k->word[n], k->flag[n]);
        for (n = 0; n < MEMORY; n += 40)
        {
            for (j = 0; j < 40 && !k->memory[n + j]; j++)
                ;
            if (j == 40)
                continue;
            fprintf(f, "memory %d ", n);
            for (j = 0; j < 40; j++)
                fprintf(f, "%02X", k->memory[n + j]);
            fputc('\n', f);
        }
    }
    fclose(f);
}

/* The index of the first key from index 'from' on that opens with these passwords, or -1. */
static int find(int from, unsigned short p1, unsigned short p2)
{
    for (; from < nkeys; from++)
        if (keys[from].pass1 == p1 && keys[from].pass2 == p2)
            return from;
    return -1;
}

static int index_of(unsigned int hid)
{
    int i;
    for (i = 0; i < nkeys; i++)
        if (keys[i].hid == hid)
            return i;
    return -1;
}

unsigned short Rockey(unsigned short function, unsigned short *handle, unsigned int *lp1,
                      unsigned int *lp2, unsigned short *p1, unsigned short *p2,
                      unsigned short *p3, unsigned short *p4, unsigned char *buffer)
{
    struct key *k;
    int i;
    unsigned int x;
    unsigned short *words[4] = { p1, p2, p3, p4 };
    static int seeded;
    switch (function)
    {
    case RY_FIND:
        load();
        i = find(0, *p1, *p2);
        if (i < 0)
            return ERR_NO_ROCKEY;
        *lp1 = keys[i].hid;
        return ERR_SUCCESS;
    case RY_FIND_NEXT:
        i = index_of(*lp1);
        i = i < 0 ? -1 : find(i + 1, *p1, *p2);
        if (i < 0)
            return ERR_NOMORE;
        *lp1 = keys[i].hid;
        return ERR_SUCCESS;
    case RY_OPEN:
        i = index_of(*lp1);
        if (i < 0 || keys[i].pass1 != *p1 || keys[i].pass2 != *p2)
            return ERR_NO_ROCKEY;
        for (i = 0; i < MAX_KEYS && opened[i]; i++)
            ;
        if (i == MAX_KEYS)
            return ERR_OPEN_OVERFLOW;
        opened[i] = *lp1;
        *handle = i + 1;
        return ERR_SUCCESS;
    }

    if (*handle < 1 || *handle > MAX_KEYS || !opened[*handle - 1] || (i = index_of(opened[*handle - 1])) < 0)
        return ERR_NO_OPEN;
    k = &keys[i];
    switch (function)
    {
    case RY_CLOSE:
        opened[*handle - 1] = 0;
        return ERR_SUCCESS;
    case RY_READ:
    case RY_WRITE:
        if (*p1 + *p2 > MEMORY)
            return ERR_INVALID_ADDR_OR_SIZE;
        if (function == RY_READ)
            memcpy(buffer, k->memory + *p1, *p2);
        else
            memcpy(k->memory + *p1, buffer, *p2), save();
        return ERR_SUCCESS;
    case RY_RANDOM:
        if (!seeded)
            srand(time(NULL)), seeded = 1;
        *p1 = rand();
        return ERR_SUCCESS;
    case RY_SEED:
        /* The stand-in's own mixing: the same seed gives the same words on the same key. */
        x = *lp2 ^ k->hid;
        for (i = 0; i < 4; i++)
        {
            x = x * 2654435761u + ((unsigned int)k->pass1 << 16 | k->pass2) + i;
            x ^= x >> 15;
            *words[i] = x >> 16;
        }
        return ERR_SUCCESS;
    case RY_READ_USERID:
        *lp1 = k->userid;
        return ERR_SUCCESS;
    case RY_CHECK_MODULE:
        if (*p1 >= MODULES)
            return ERR_INVALID_ADDR_OR_SIZE;
        *p2 = k->word[*p1] != 0;
        *p3 = k->flag[*p1];
        return ERR_SUCCESS;
    case RY_DECREASE:
        if (*p1 >= MODULES)
            return ERR_INVALID_ADDR_OR_SIZE;
        if (k->word[*p1] == 0 || !k->flag[*p1])
            return ERR_DECREASE;
        k->word[*p1]--;
        save();
        return ERR_SUCCESS;
    case RY_GET_TIMER_EX: /* the stand-in key has no module timers */
        *p3 = 0;
        return ERR_SUCCESS;
    case RY_ADJUST_TIMER_EX:
        return ERR_SUCCESS;
    case RY_CALCULATE1: /* the stand-in key holds no algorithm */
        return ERR_AR_WRONGBEGIN;
    }
    return ERR_UNKNOWN_COMMAND;
}
