/* Stand-in for KaboomAdrioFxPlus (one feeder, outputs, extended outputs, IR prize detector, callbacks). */
#include "kaboom_board.h"

#include <stddef.h>

const char kb_library_name[] = "libKaboomAdrioFxPlus";

/* KaboomAdrioFxPlusDll.FuncKaboom*Event (cdecl). */
typedef void (*FuncKaboomKeyboardEvent)(uint16_t un16KeyPressed);
typedef void (*FuncKaboomCoinEvent)(uint16_t un16CoinCount1, uint16_t un16CoinCount2);
typedef void (*FuncKaboomObjectDetectedEvent)(uint16_t un16Output, uint16_t un16PulseCnt);
typedef void (*FuncKaboomObjectNotDetectedEvent)(uint16_t un16Output);

/* Keyboard and coin callbacks are kept for the session; with no coin slot or keypad here they
 * never change, so they are never called. */
static FuncKaboomKeyboardEvent s_KeyboardCallBack;
static FuncKaboomCoinEvent s_CoinCountCallBack;
static FuncKaboomObjectDetectedEvent s_ObjectDetectedCallBack;
static FuncKaboomObjectNotDetectedEvent s_ObjectNotDetectedCallBack;

KABOOM_EXPORT kaboom_error InitLib(int nSerialPort,
                                   FuncKaboomKeyboardEvent pFctKeyboardCallBack,
                                   FuncKaboomCoinEvent pFctCoinCountCallBack,
                                   FuncKaboomObjectDetectedEvent pFctObjectDetectedCallBack,
                                   FuncKaboomObjectNotDetectedEvent pFctObjectNotDetectedCallBack)
{
    s_KeyboardCallBack = pFctKeyboardCallBack;
    s_CoinCountCallBack = pFctCoinCountCallBack;
    s_ObjectDetectedCallBack = pFctObjectDetectedCallBack;
    s_ObjectNotDetectedCallBack = pFctObjectNotDetectedCallBack;
    return kb_open(nSerialPort, 1);
}

KABOOM_EXPORT void CloseLib(void)
{
    s_KeyboardCallBack = NULL;
    s_CoinCountCallBack = NULL;
    s_ObjectDetectedCallBack = NULL;
    s_ObjectNotDetectedCallBack = NULL;
    kb_close();
}

/* ResetCoinCount, Get/SetTicketFeederTicketToFeedCount, GetTicketFeederCount and ResetTicketFeeder,
 * the same as KaboomAdrioFx's (kaboom_board.h). */
KB_ONE_FEEDER_EXPORTS

KABOOM_EXPORT kaboom_error SetOutput(uint16_t un16Msk)
{
    KB_REQUIRE_OPEN();
    kb_bank_set(KB_OUTPUTS, un16Msk);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error ClearOutput(uint16_t un16Msk)
{
    KB_REQUIRE_OPEN();
    kb_bank_clear(KB_OUTPUTS, un16Msk);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error SetExtendedOutput(uint16_t un16Msk)
{
    KB_REQUIRE_OPEN();
    kb_bank_set(KB_EXTENDED_OUTPUTS, un16Msk);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error ClearExtendedOutput(uint16_t un16Msk)
{
    KB_REQUIRE_OPEN();
    kb_bank_clear(KB_EXTENDED_OUTPUTS, un16Msk);
    return KABOOM_NO_ERROR;
}

/* Drives the prize output; the prize drops through the IR detector at once, so the detected
 * callback is called before this returns. */
KABOOM_EXPORT kaboom_error StartIRDetector(uint16_t un16Output)
{
    KB_REQUIRE_OPEN();
    kb_log("prize output %u: prize dispensed, IR detector saw it", un16Output);
    if (s_ObjectDetectedCallBack != NULL)
    {
        s_ObjectDetectedCallBack(un16Output, 1);
    }
    return KABOOM_NO_ERROR;
}
