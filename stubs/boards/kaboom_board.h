/* Stand-in for the Kaboom AdrioFx I/O boards: state shared by the three board libraries. */
#ifndef KABOOM_BOARD_H
#define KABOOM_BOARD_H

#include <stdint.h>

/* Only the functions the game imports are exported; everything else stays inside the library. */
#define KABOOM_EXPORT __attribute__((visibility("default")))

/* KABOOM_DLL_ERROR of the C# wrappers (one byte). */
typedef uint8_t kaboom_error;
#define KABOOM_NO_ERROR 0
#define KABOOM_SERIAL_COMMUNICATION_INITIALIZATION_ERROR 1
#define KABOOM_SERIAL_COMMUNICATION_NOT_INITIALIZED 2
#define KABOOM_SERIAL_COMMUNICATION_ERROR 3

#define KB_FEEDER_COUNT 4
#define KB_COIN_INPUT_COUNT 8

/* Defined by each library's entry file, e.g. "libKaboomAdrioFx"; prefixes every line it prints. */
extern const char kb_library_name[];

void kb_log(const char *i_Format, ...) __attribute__((format(printf, 1, 2)));

/* Every board call but InitLib answers this way until the library is open. */
#define KB_REQUIRE_OPEN() \
    do \
    { \
        if (!kb_is_open()) \
        { \
            return KABOOM_SERIAL_COMMUNICATION_NOT_INITIALIZED; \
        } \
    } while (0)

kaboom_error kb_open(int i_SerialPort, int i_FeederCount);
void kb_close(void);
int kb_is_open(void);
int kb_feeder_count(void);

/* Coin inputs (absolute counters, two per door) and keypad press counters. */
uint16_t kb_coin_count(int i_Input);
void kb_reset_coin_count(int i_Input);
uint16_t kb_key_count(int i_Key);

/* Feeders, numbered from 0. The target and the counter are absolute, wrapping 16-bit pointers:
 * the feeder pays out while the counter is behind the target. */
uint16_t kb_feeder_target(int i_Feeder);
void kb_feeder_set_target(int i_Feeder, uint16_t i_Target);
uint16_t kb_feeder_counter(int i_Feeder);
int kb_feeder_empty(int i_Feeder);
void kb_feeder_reset(int i_Feeder);

/* Output banks: lamps/relays, extended outputs (mechanical counters), player button lights. */
enum kb_bank { KB_OUTPUTS, KB_EXTENDED_OUTPUTS, KB_PLAYER_LIGHTS, KB_BANK_COUNT };
void kb_bank_set(enum kb_bank i_Bank, uint16_t i_Mask);
void kb_bank_clear(enum kb_bank i_Bank, uint16_t i_Mask);

/* The coin and feeder calls of the one-feeder boards (KaboomAdrioFx, KaboomAdrioFxPlus): two coin
 * inputs and feeder 0. Both libraries export them under the same names, see KB_ONE_FEEDER_EXPORTS. */
kaboom_error kb_one_feeder_reset_coin_count(uint16_t *o_CoinCount1, uint16_t *o_CoinCount2);
kaboom_error kb_one_feeder_get_target(uint16_t *o_Target);
kaboom_error kb_one_feeder_set_target(uint16_t i_Target);
kaboom_error kb_one_feeder_get_count(uint16_t *o_Counter, uint16_t *o_IsEmpty);
kaboom_error kb_one_feeder_reset(void);

/* Defines, in the entry file of a one-feeder library, the exported calls it shares with the other
 * one, with the names and arguments the C# wrappers import. */
#define KB_ONE_FEEDER_EXPORTS \
    KABOOM_EXPORT kaboom_error ResetCoinCount(uint16_t *pun16CoinCounter1, uint16_t *pun16CoinCounter2) \
    { \
        return kb_one_feeder_reset_coin_count(pun16CoinCounter1, pun16CoinCounter2); \
    } \
    KABOOM_EXPORT kaboom_error GetTicketFeederTicketToFeedCount(uint16_t *pun16TicketToFeedCount) \
    { \
        return kb_one_feeder_get_target(pun16TicketToFeedCount); \
    } \
    KABOOM_EXPORT kaboom_error SetTicketFeederTicketToFeedCount(uint16_t un16TicketToFeedCount) \
    { \
        return kb_one_feeder_set_target(un16TicketToFeedCount); \
    } \
    KABOOM_EXPORT kaboom_error GetTicketFeederCount(uint16_t *pun16FeederCount, uint16_t *pun16IsEmpty) \
    { \
        return kb_one_feeder_get_count(pun16FeederCount, pun16IsEmpty); \
    } \
    KABOOM_EXPORT kaboom_error ResetTicketFeeder(void) \
    { \
        return kb_one_feeder_reset(); \
    }

#endif
