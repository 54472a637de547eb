/* 替身：斗地主游戏客户端的代替品（不玩牌，只占内存）。进程名 HLDDZ。
 * 在 HlddzAddr 的地址上放 MemHlddz 读的东西，标准输入每行一条命令，立即生效并回 "ok"：
 *   seat S              我的座位 (0..2)
 *   ready a b c         三个座位的准备状态
 *   count a b c         三个座位的张数
 *   hand c1 c2 ...      我的牌（十六进制牌码）
 *   bottom c1 c2 c3     三张底牌
 *   play S c1 c2 ...    座位 S 出牌：记下出的牌，张数减少（我出的也从手上拿掉）
 * 输入结束就退出。 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>

struct mem {                 /* 与 src/HlddzVar.cs 的 HlddzAddr 对应，从 0x00500000 起 */
    int seat, pad0[3];       /* 0x000 */
    int ready[3], pad1;      /* 0x010 */
    int count[3], pad2[5];   /* 0x020 */
    int hand[60];            /* 0x040，每张牌 12 字节 */
    char pad3[0x200 - 0x40 - 240];
    int bottom[64];          /* 0x200 */
    int out[3][64];          /* 0x300, 0x400, 0x500 */
};

static int cards(char *rest, int *slot, int max)
{
    int n = 0;
    for (char *t = strtok(rest, " \t\n"); t && n < max; t = strtok(NULL, " \t\n"))
        slot[3 * n++] = (int)strtol(t, NULL, 16);
    return n;
}

int main(void)
{
    struct mem *m = mmap((void *)0x00500000, sizeof *m, PROT_READ | PROT_WRITE,
                         MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
    if (m != (void *)0x00500000) { perror("mmap 0x00500000"); return 1; }
    char line[512], cmd[16];
    int s, n;
    while (fgets(line, sizeof line, stdin)) {
        if (sscanf(line, "%15s %n", cmd, &n) != 1) continue;
        char *rest = line + n;
        if (!strcmp(cmd, "seat")) m->seat = atoi(rest);
        else if (!strcmp(cmd, "ready")) sscanf(rest, "%d %d %d", &m->ready[0], &m->ready[1], &m->ready[2]);
        else if (!strcmp(cmd, "count")) sscanf(rest, "%d %d %d", &m->count[0], &m->count[1], &m->count[2]);
        else if (!strcmp(cmd, "hand")) { memset(m->hand, 0, sizeof m->hand); cards(rest, m->hand, 20); }
        else if (!strcmp(cmd, "bottom")) cards(rest, m->bottom, 3);
        else if (!strcmp(cmd, "play") && sscanf(rest, "%d %n", &s, &n) == 1 && s >= 0 && s < 3) {
            int k = cards(rest + n, m->out[s], 20);
            m->count[s] -= k;
            for (int i = 0; s == m->seat && i < k; i++)      /* 我出的牌从手上拿掉 */
                for (int j = 0; j < 20; j++)
                    if (m->hand[3 * j] == m->out[s][3 * i]) {
                        memmove(&m->hand[3 * j], &m->hand[3 * j + 3], (19 - j) * 12);
                        m->hand[57] = 0;
                        break;
                    }
        }
        else { printf("? %s", line); fflush(stdout); continue; }
        printf("ok\n");
        fflush(stdout);
    }
    return 0;
}
