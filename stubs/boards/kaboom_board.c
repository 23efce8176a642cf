/* Stand-in for the Kaboom AdrioFx I/O boards: the board state every board library keeps.
 *
 * There is no serial port and no thread. Each call answers from the state below; the feeders pay
 * out at a fixed rate, counted from the monotonic clock whenever a call looks at them. What the
 * board would do (tickets fed, outputs switched) is printed on standard error.
 *
 * Environment:
 *   KABOOM_TICKET_STOCK      tickets loaded in each feeder (unset = endless). When they run out the
 *                            feeder reports empty. A feeder reset reloads it.
 *   KABOOM_TICKET_REFILL_MS  milliseconds after which the attendant reloads an empty feeder (unset =
 *                            never); the feeder then goes on toward its target.
 *   KABOOM_TICKET_MS         milliseconds per ticket (default 100; 0 = a target is paid out at the
 *                            next look, which suits tests that run frames faster than real time).
 */
#include "kaboom_board.h"

#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define KB_ENDLESS (-1LL)

struct kb_feeder
{
    uint16_t target;
    uint16_t counter;
    long long stock;       /* tickets left, or KB_ENDLESS */
    int feeding;           /* the counter is behind the target and the motor runs */
    long long next_ms;     /* when the next ticket comes out */
    long long empty_ms;    /* when the stock ran out */
};

static struct
{
    int open;
    int port;
    int feeder_count;
    long long stock;
    long long ticket_ms;
    long long refill_ms;
    uint16_t coins[KB_COIN_INPUT_COUNT];
    uint16_t keys[4];
    uint16_t banks[KB_BANK_COUNT];
    struct kb_feeder feeders[KB_FEEDER_COUNT];
} kb;

static const char *const kb_bank_names[KB_BANK_COUNT] = { "outputs", "extended outputs", "player lights" };

void kb_log(const char *i_Format, ...)
{
    va_list l_Args;
    fprintf(stderr, "[%s] ", kb_library_name);
    va_start(l_Args, i_Format);
    vfprintf(stderr, i_Format, l_Args);
    va_end(l_Args);
    fputc('\n', stderr);
    fflush(stderr);
}

static long long kb_now_ms(void)
{
    struct timespec l_Now;
    clock_gettime(CLOCK_MONOTONIC, &l_Now);
    return (long long)l_Now.tv_sec * 1000LL + l_Now.tv_nsec / 1000000LL;
}

/* A non-negative integer from the environment, or i_Default when unset; i_Default too (with a
 * warning) when the value is not a number. */
static long long kb_env_number(const char *i_Name, long long i_Default)
{
    const char *l_Text = getenv(i_Name);
    char *l_End = NULL;
    long long l_Value;

    if (l_Text == NULL || *l_Text == '\0')
    {
        return i_Default;
    }
    errno = 0;
    l_Value = strtoll(l_Text, &l_End, 10);
    if (errno != 0 || *l_End != '\0' || l_Value < 0)
    {
        kb_log("ignoring %s=\"%s\" (not a whole number >= 0)", i_Name, l_Text);
        return i_Default;
    }
    return l_Value;
}

static void kb_describe_stock(char *o_Text, size_t i_Size, long long i_Stock)
{
    if (i_Stock == KB_ENDLESS)
    {
        snprintf(o_Text, i_Size, "endless");
    }
    else
    {
        snprintf(o_Text, i_Size, "%lld", i_Stock);
    }
}

kaboom_error kb_open(int i_SerialPort, int i_FeederCount)
{
    char l_Stock[32];
    int l_Feeder;

    if (kb.open)
    {
        kb_log("InitLib(%d): closing the session on port %d first", i_SerialPort, kb.port);
    }
    kb.open = 1;
    kb.port = i_SerialPort;
    kb.feeder_count = i_FeederCount;
    kb.stock = kb_env_number("KABOOM_TICKET_STOCK", KB_ENDLESS);
    kb.ticket_ms = kb_env_number("KABOOM_TICKET_MS", 100);
    kb.refill_ms = kb_env_number("KABOOM_TICKET_REFILL_MS", KB_ENDLESS);
    for (l_Feeder = 0; l_Feeder < KB_FEEDER_COUNT; ++l_Feeder)
    {
        kb.feeders[l_Feeder].target = 0;
        kb.feeders[l_Feeder].counter = 0;
        kb.feeders[l_Feeder].stock = kb.stock;
        kb.feeders[l_Feeder].feeding = 0;
        kb.feeders[l_Feeder].empty_ms = kb_now_ms();
    }
    kb_describe_stock(l_Stock, sizeof l_Stock, kb.stock);
    kb_log("board ready on serial port %d: %d feeder(s), stock %s ticket(s) each, one ticket every %lld ms",
           i_SerialPort, i_FeederCount, l_Stock, kb.ticket_ms);
    return KABOOM_NO_ERROR;
}

void kb_close(void)
{
    if (kb.open)
    {
        kb.open = 0;
        kb_log("board closed");
    }
}

int kb_is_open(void)
{
    return kb.open;
}

int kb_feeder_count(void)
{
    return kb.feeder_count;
}

uint16_t kb_coin_count(int i_Input)
{
    return kb.coins[i_Input];
}

void kb_reset_coin_count(int i_Input)
{
    kb.coins[i_Input] = 0;
}

uint16_t kb_key_count(int i_Key)
{
    return kb.keys[i_Key];
}

/* Tickets between the counter and the target; a target behind the counter asks for nothing. */
static uint16_t kb_feeder_pending(const struct kb_feeder *i_Feeder)
{
    uint16_t l_Pending = (uint16_t)(i_Feeder->target - i_Feeder->counter);
    return (l_Pending < 0x8000) ? l_Pending : 0;
}

/* The attendant reloads an empty feeder KABOOM_TICKET_REFILL_MS after it ran out; with tickets
 * still to feed, the motor starts again. True when a reload was due by i_Now. */
static int kb_feeder_refill(int i_Feeder, long long i_Now)
{
    struct kb_feeder *l_Feeder = &kb.feeders[i_Feeder];
    long long l_ReloadMs;
    char l_Stock[32];

    if (l_Feeder->stock != 0 || kb.stock == 0 || kb.refill_ms < 0)
    {
        return 0;
    }
    l_ReloadMs = l_Feeder->empty_ms + kb.refill_ms;
    if (l_ReloadMs > i_Now)
    {
        return 0;
    }
    l_Feeder->stock = kb.stock;
    kb_describe_stock(l_Stock, sizeof l_Stock, l_Feeder->stock);
    kb_log("feeder %d: reloaded, stock %s", i_Feeder + 1, l_Stock);
    if (kb_feeder_pending(l_Feeder) != 0)
    {
        l_Feeder->feeding = 1;
        l_Feeder->next_ms = l_ReloadMs + kb.ticket_ms;
    }
    return 1;
}

/* Pays out the tickets whose time has come since the last look, reloads included. */
static void kb_feeder_advance(int i_Feeder)
{
    struct kb_feeder *l_Feeder = &kb.feeders[i_Feeder];
    long long l_Now = kb_now_ms();

    do
    {
        unsigned l_Fed = 0;

        if (!l_Feeder->feeding)
        {
            continue;
        }
        while (l_Feeder->next_ms <= l_Now && kb_feeder_pending(l_Feeder) != 0 && l_Feeder->stock != 0)
        {
            ++l_Feeder->counter;
            if (l_Feeder->stock > 0 && --l_Feeder->stock == 0)
            {
                l_Feeder->empty_ms = l_Feeder->next_ms;
            }
            l_Feeder->next_ms += kb.ticket_ms;
            ++l_Fed;
        }
        if (l_Fed != 0)
        {
            kb_log("feeder %d: %u ticket(s) fed, counter %u, target %u",
                   i_Feeder + 1, l_Fed, l_Feeder->counter, l_Feeder->target);
        }
        if (kb_feeder_pending(l_Feeder) == 0)
        {
            l_Feeder->feeding = 0;
            kb_log("feeder %d: done, counter %u", i_Feeder + 1, l_Feeder->counter);
        }
        else if (l_Feeder->stock == 0)
        {
            l_Feeder->feeding = 0;
            kb_log("feeder %d: empty, %u ticket(s) not fed (counter %u, target %u)",
                   i_Feeder + 1, kb_feeder_pending(l_Feeder), l_Feeder->counter, l_Feeder->target);
        }
    } while (kb_feeder_refill(i_Feeder, l_Now));
}

uint16_t kb_feeder_target(int i_Feeder)
{
    kb_feeder_advance(i_Feeder);
    return kb.feeders[i_Feeder].target;
}

void kb_feeder_set_target(int i_Feeder, uint16_t i_Target)
{
    struct kb_feeder *l_Feeder = &kb.feeders[i_Feeder];

    kb_feeder_advance(i_Feeder);
    l_Feeder->target = i_Target;
    kb_log("feeder %d: target %u, %u ticket(s) to feed from counter %u",
           i_Feeder + 1, i_Target, kb_feeder_pending(l_Feeder), l_Feeder->counter);
    if (kb_feeder_pending(l_Feeder) == 0)
    {
        l_Feeder->feeding = 0;
    }
    else if (l_Feeder->stock == 0)
    {
        l_Feeder->feeding = 0;
        kb_log("feeder %d: empty, nothing fed", i_Feeder + 1);
    }
    else if (!l_Feeder->feeding)
    {
        l_Feeder->feeding = 1;
        l_Feeder->next_ms = kb_now_ms() + kb.ticket_ms;
    }
}

uint16_t kb_feeder_counter(int i_Feeder)
{
    kb_feeder_advance(i_Feeder);
    return kb.feeders[i_Feeder].counter;
}

int kb_feeder_empty(int i_Feeder)
{
    kb_feeder_advance(i_Feeder);
    return kb.feeders[i_Feeder].stock == 0;
}

void kb_feeder_reset(int i_Feeder)
{
    struct kb_feeder *l_Feeder = &kb.feeders[i_Feeder];
    char l_Stock[32];

    kb_feeder_advance(i_Feeder);
    l_Feeder->target = 0;
    l_Feeder->counter = 0;
    l_Feeder->feeding = 0;
    l_Feeder->stock = kb.stock;
    l_Feeder->empty_ms = kb_now_ms();
    kb_describe_stock(l_Stock, sizeof l_Stock, l_Feeder->stock);
    kb_log("feeder %d: reset, counter 0, target 0, stock %s", i_Feeder + 1, l_Stock);
}

void kb_bank_set(enum kb_bank i_Bank, uint16_t i_Mask)
{
    kb.banks[i_Bank] |= i_Mask;
    kb_log("%s set 0x%04X, now 0x%04X", kb_bank_names[i_Bank], i_Mask, kb.banks[i_Bank]);
}

void kb_bank_clear(enum kb_bank i_Bank, uint16_t i_Mask)
{
    kb.banks[i_Bank] &= (uint16_t)~i_Mask;
    kb_log("%s cleared 0x%04X, now 0x%04X", kb_bank_names[i_Bank], i_Mask, kb.banks[i_Bank]);
}

kaboom_error kb_one_feeder_reset_coin_count(uint16_t *o_CoinCount1, uint16_t *o_CoinCount2)
{
    KB_REQUIRE_OPEN();
    kb_reset_coin_count(0);
    kb_reset_coin_count(1);
    *o_CoinCount1 = kb_coin_count(0);
    *o_CoinCount2 = kb_coin_count(1);
    return KABOOM_NO_ERROR;
}

kaboom_error kb_one_feeder_get_target(uint16_t *o_Target)
{
    KB_REQUIRE_OPEN();
    *o_Target = kb_feeder_target(0);
    return KABOOM_NO_ERROR;
}

kaboom_error kb_one_feeder_set_target(uint16_t i_Target)
{
    KB_REQUIRE_OPEN();
    kb_feeder_set_target(0, i_Target);
    return KABOOM_NO_ERROR;
}

kaboom_error kb_one_feeder_get_count(uint16_t *o_Counter, uint16_t *o_IsEmpty)
{
    KB_REQUIRE_OPEN();
    *o_Counter = kb_feeder_counter(0);
    *o_IsEmpty = (uint16_t)kb_feeder_empty(0);
    return KABOOM_NO_ERROR;
}

kaboom_error kb_one_feeder_reset(void)
{
    KB_REQUIRE_OPEN();
    kb_feeder_reset(0);
    return KABOOM_NO_ERROR;
}
