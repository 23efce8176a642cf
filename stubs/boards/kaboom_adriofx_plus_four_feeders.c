/* Stand-in for KaboomAdrioFxPlusFourFeeders ("Adrio5": four feeders, four coin doors, player lights). */
#include "kaboom_board.h"

#include <stddef.h>

const char kb_library_name[] = "libKaboomAdrioFxPlusFourFeeders";

/* The structures of KaboomAdrioFxPlusFourFeedersDll, 16-bit fields in declaration order. */
typedef struct
{
    uint16_t un16FeederId;
    uint16_t un16Cnt;
} AdrioTicketToFeedTy;

typedef struct
{
    uint16_t un16Cnt1;
    uint16_t un16Cnt2;
    uint16_t un16Cnt3;
    uint16_t un16Cnt4;
    uint16_t un16AllFeederEmpty;
} AdrioFeededTicketTy;

typedef struct
{
    uint16_t un16AllFeeder;
} AdrioRstTicketFeederCntTy;

typedef struct
{
    uint16_t un16AllDoor;
} AdrioRstCoinCounterTy;

typedef struct
{
    uint16_t un16EventMask;
} AdrioEventMaskTy;

typedef struct
{
    uint16_t un16AllLight;
} AdrioPlayerButtonLightTy;

typedef struct
{
    uint16_t un16CoinInput1;
    uint16_t un16CoinInput2;
} AdrioCoinCounterTy;

typedef struct
{
    AdrioCoinCounterTy Door1;
    AdrioCoinCounterTy Door2;
    AdrioCoinCounterTy Door3;
    AdrioCoinCounterTy Door4;
} AdrioCoinCounterEvtTy;

typedef struct
{
    uint16_t un16AllKeys;
} AdrioKeypadTy;

typedef struct
{
    uint16_t un16FeederId;
    uint16_t un16Status;
} AdrioTicketFeederEvtTy;

typedef struct
{
    uint16_t un16AllButton;
} AdrioPlayerButtonTy;

/* KaboomAdrioFxPlusFourFeedersDll.FuncAdrio*Event (cdecl, structures by value). */
typedef void (*FuncAdrioKeyboardEvent)(AdrioKeypadTy KeypadEvent);
typedef void (*FuncAdrioCoinEvent)(AdrioCoinCounterEvtTy CoinCounterEvent);
typedef void (*FuncAdrioTicketEvent)(AdrioTicketFeederEvtTy TicketFeederEvent);
typedef void (*FuncAdrioPlayerButtonEvent)(AdrioPlayerButtonTy PlayerButtonEvent);

/* Kept for the session. Keypad, coin doors and player buttons never change here, so no event is
 * ever due; the mask only records which classes the game enabled. */
static FuncAdrioKeyboardEvent s_KeyboardCallBack;
static FuncAdrioCoinEvent s_CoinCallBack;
static FuncAdrioTicketEvent s_TicketCallBack;
static FuncAdrioPlayerButtonEvent s_PlayerButtonCallBack;
static uint16_t s_EventMask;

/* Feeder ids run from 1 to 4. */
static int IsFeederId(uint16_t i_FeederId)
{
    return i_FeederId >= 1 && i_FeederId <= kb_feeder_count();
}

KABOOM_EXPORT kaboom_error InitLib(int32_t nSerialPort,
                                   FuncAdrioKeyboardEvent pFctKeyboardCallBack,
                                   FuncAdrioCoinEvent pFctCoinCallBack,
                                   FuncAdrioTicketEvent pFctTicketCallBack,
                                   FuncAdrioPlayerButtonEvent pFctPlayerButtonCallBack)
{
    s_KeyboardCallBack = pFctKeyboardCallBack;
    s_CoinCallBack = pFctCoinCallBack;
    s_TicketCallBack = pFctTicketCallBack;
    s_PlayerButtonCallBack = pFctPlayerButtonCallBack;
    s_EventMask = 0;
    return kb_open(nSerialPort, KB_FEEDER_COUNT);
}

KABOOM_EXPORT void CloseLib(void)
{
    s_KeyboardCallBack = NULL;
    s_CoinCallBack = NULL;
    s_TicketCallBack = NULL;
    s_PlayerButtonCallBack = NULL;
    kb_close();
}

KABOOM_EXPORT kaboom_error SetEventMaskAdrio5(AdrioEventMaskTy EventMask)
{
    KB_REQUIRE_OPEN();
    s_EventMask |= EventMask.un16EventMask;
    kb_log("event mask set 0x%04X, now 0x%04X", EventMask.un16EventMask, s_EventMask);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error GetTicketFeederCountToFeedAdrio5(uint16_t un16FeederId, AdrioTicketToFeedTy *pTicketToFeed)
{
    KB_REQUIRE_OPEN();
    if (!IsFeederId(un16FeederId))
    {
        return KABOOM_SERIAL_COMMUNICATION_ERROR;
    }
    pTicketToFeed->un16FeederId = un16FeederId;
    pTicketToFeed->un16Cnt = kb_feeder_target(un16FeederId - 1);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error SetTicketFeederCountToFeedAdrio5(AdrioTicketToFeedTy TicketToFeedCount)
{
    KB_REQUIRE_OPEN();
    if (!IsFeederId(TicketToFeedCount.un16FeederId))
    {
        return KABOOM_SERIAL_COMMUNICATION_ERROR;
    }
    kb_feeder_set_target(TicketToFeedCount.un16FeederId - 1, TicketToFeedCount.un16Cnt);
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error GetTicketFeederCountAdrio5(AdrioFeededTicketTy *pFeededTicket)
{
    uint16_t l_Empty = 0;
    int l_Feeder;

    KB_REQUIRE_OPEN();
    pFeededTicket->un16Cnt1 = kb_feeder_counter(0);
    pFeededTicket->un16Cnt2 = kb_feeder_counter(1);
    pFeededTicket->un16Cnt3 = kb_feeder_counter(2);
    pFeededTicket->un16Cnt4 = kb_feeder_counter(3);
    for (l_Feeder = 0; l_Feeder < KB_FEEDER_COUNT; ++l_Feeder)
    {
        if (kb_feeder_empty(l_Feeder))
        {
            l_Empty |= (uint16_t)(1u << l_Feeder);
        }
    }
    pFeededTicket->un16AllFeederEmpty = l_Empty;
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error ResetTicketFeederAdrio5(AdrioRstTicketFeederCntTy RstTicketFeederCount)
{
    int l_Feeder;

    KB_REQUIRE_OPEN();
    for (l_Feeder = 0; l_Feeder < KB_FEEDER_COUNT; ++l_Feeder)
    {
        if (RstTicketFeederCount.un16AllFeeder & (1u << l_Feeder))
        {
            kb_feeder_reset(l_Feeder);
        }
    }
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error ResetCoinCountAdrio5(AdrioRstCoinCounterTy RstCoinCounter)
{
    int l_Input;

    KB_REQUIRE_OPEN();
    for (l_Input = 0; l_Input < KB_COIN_INPUT_COUNT; ++l_Input)
    {
        if (RstCoinCounter.un16AllDoor & (1u << l_Input))
        {
            kb_reset_coin_count(l_Input);
        }
    }
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error SetPlayerButtonLight(AdrioPlayerButtonLightTy PlayerButtonLight)
{
    KB_REQUIRE_OPEN();
    kb_bank_set(KB_PLAYER_LIGHTS, (uint16_t)(PlayerButtonLight.un16AllLight & 0xF));
    return KABOOM_NO_ERROR;
}

KABOOM_EXPORT kaboom_error ClrPlayerButtonLight(AdrioPlayerButtonLightTy PlayerButtonLight)
{
    KB_REQUIRE_OPEN();
    kb_bank_clear(KB_PLAYER_LIGHTS, (uint16_t)(PlayerButtonLight.un16AllLight & 0xF));
    return KABOOM_NO_ERROR;
}
