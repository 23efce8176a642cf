/* Stand-in for KaboomAdrioFx, the default board's library (polled: coins, keypad, one feeder). */
#include "kaboom_board.h"

const char kb_library_name[] = "libKaboomAdrioFx";

/* KaboomAdrioFxDll.KaboomKeypad: press counters, in this order. */
typedef struct
{
    uint16_t un8UpButtonPressCount;
    uint16_t un8DownButtonPressCount;
    uint16_t un8OperatorButtonPressCount;
    uint16_t un8SelectButtonPressCount;
} KaboomKeypad;

KABOOM_EXPORT kaboom_error InitLib(int nSerialPort)
{
    return kb_open(nSerialPort, 1);
}

KABOOM_EXPORT void CloseLib(void)
{
    kb_close();
}

KABOOM_EXPORT kaboom_error GetKeypadCount(KaboomKeypad *pKeypadCount)
{
    KB_REQUIRE_OPEN();
    pKeypadCount->un8UpButtonPressCount = kb_key_count(0);
    pKeypadCount->un8DownButtonPressCount = kb_key_count(1);
    pKeypadCount->un8OperatorButtonPressCount = kb_key_count(2);
    pKeypadCount->un8SelectButtonPressCount = kb_key_count(3);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error GetCurrentCoinCount(uint16_t *pun16CoinCounter1, uint16_t *pun16CoinCounter2)
{
    KB_REQUIRE_OPEN();
    *pun16CoinCounter1 = kb_coin_count(0);
    *pun16CoinCounter2 = kb_coin_count(1);
    return KABOOM_NO_ERROR;
}

/* ResetCoinCount, Get/SetTicketFeederTicketToFeedCount, GetTicketFeederCount and ResetTicketFeeder,
 * the same as KaboomAdrioFxPlus's (kaboom_board.h). */
KB_ONE_FEEDER_EXPORTS
