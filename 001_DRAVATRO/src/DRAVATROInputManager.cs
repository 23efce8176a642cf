/*
 * Turns button events from KaboomManager into per-frame pressed, released and held flags, and
 * merges them with Unity keyboard checks. Start builds one state object per logical button and
 * subscribes OnKeyEvent. Each event sets a flag and queues its state object, and LateUpdate clears
 * the queued flags, so a press or release reads true only until the end of the frame it arrived
 * in. The public Get methods OR the event flag with Input.GetKeyDown or GetKeyUp on fixed keys, so
 * either source triggers the same action.
 */
using System.Collections.Generic;
using UnityEngine;

public class DRAVATROInputManager : DRAVATRO.Singleton<DRAVATROInputManager>
{
    /// <summary>
    /// State of one logical button: m_GetKeyDown and m_GetKeyUp are one-frame edges cleared by
    /// LateUpdate, while m_GetKey tracks whether the button is held and is set directly by
    /// OnKeyEvent.
    /// </summary>
    private class KaboomKeyInput
    {
        public bool m_GetKeyDown;
        public bool m_GetKeyUp;
        public bool m_GetKey;

        public void SetKeyDown()
        {
            this.m_GetKeyDown = true;
        }
        public void ResetKeyDown()
        {
            this.m_GetKeyDown = false;
        }
        public void SetKeyUp()
        {
            this.m_GetKeyUp = true;
        }
        public void ResetKeyUp()
        {
            this.m_GetKeyUp = false;
        }       
    }


    private enum KaboomButtons
    {
        Left,
        Select,
        Right,
        Operator
    }

    public static bool INPUTS_LOCKED = false;
    private const KeyCode m_Player1Up = KeyCode.W;
    private const KeyCode m_Player2Up = KeyCode.UpArrow;
    private const KeyCode m_OperatorUp = KeyCode.Keypad1;
    private const KeyCode m_OperatorDown = KeyCode.Keypad3;
    private const KeyCode m_SelectButton = KeyCode.Keypad2;
    private const KeyCode m_OperatorButton = KeyCode.O;

    /// <summary>
    /// Buttons whose down or up flag was raised since the last LateUpdate; a button pressed twice
    /// in one frame appears twice here, which only clears its flag twice.
    /// </summary>
    private List<KaboomKeyInput> m_CurrentlyPressedButtons = new List<KaboomKeyInput>();
    private List<KaboomKeyInput> m_CurrentlyReleasedButtons = new List<KaboomKeyInput>();
    /// <summary>
    /// Filled in Start; every Get method indexes it, so calling one before Start has run throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<KaboomButtons, KaboomKeyInput> m_KaboomButtons = new Dictionary<KaboomButtons, KaboomKeyInput>();

    void Start()
    {
        this.m_KaboomButtons.Add(KaboomButtons.Left, new KaboomKeyInput());
        this.m_KaboomButtons.Add(KaboomButtons.Select, new KaboomKeyInput());
        this.m_KaboomButtons.Add(KaboomButtons.Right, new KaboomKeyInput());
        this.m_KaboomButtons.Add(KaboomButtons.Operator, new KaboomKeyInput());

        // OnDestroy removes this callback again, but only while the manager still exists.
        DRAVATRO.Singleton<KaboomManager>.Instance.RegisterOnKeyboardEventCallback(this.OnKeyEvent);
    }
    /// <summary>
    /// Runs after all Update calls, so a flag raised before a script polls in Update stays readable
    /// that frame and is cleared before the next one.
    /// </summary>
    private void LateUpdate()
    {
        // The increment expression decrements and then increments, so l_i stays 0. Each pass
        // resets and removes the head element, and the loop ends when the list is empty; with
        // three entries it runs three times, always at index 0.
        for (int l_i = 0; l_i < this.m_CurrentlyPressedButtons.Count; l_i--, l_i++ )
        {
            this.m_CurrentlyPressedButtons[l_i].ResetKeyDown();
            this.m_CurrentlyPressedButtons.RemoveAt(l_i);
        }
        for (int l_i = 0; l_i < this.m_CurrentlyReleasedButtons.Count; l_i--, l_i++)
        {
            this.m_CurrentlyReleasedButtons[l_i].ResetKeyUp();
            this.m_CurrentlyReleasedButtons.RemoveAt(l_i);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Checking Exists first keeps this from reaching for KaboomManager.Instance when that
        // manager is already gone.
        if(DRAVATRO.Singleton<KaboomManager>.Exists())
        {
            DRAVATRO.Singleton<KaboomManager>.Instance.UnregisterOnKeyboardEventCallback(this.OnKeyEvent);
        }
    }
    /// <summary>
    /// Raises the edge and queues the state so the next LateUpdate clears it.
    /// </summary>
    void SetOnKeyPressed(KaboomKeyInput i_KeyInput)
    {
        i_KeyInput.SetKeyDown();
        m_CurrentlyPressedButtons.Add(i_KeyInput);
    }

    void SetOnKeyReleased(KaboomKeyInput i_KeyInput)
    {
        i_KeyInput.SetKeyUp();
        m_CurrentlyReleasedButtons.Add(i_KeyInput);
    }

    /// <summary>
    /// UP events drive Left and DOWN events drive Right. Each press sets the held flag and a down
    /// edge, and each release clears the held flag and sets an up edge; values not matched here
    /// change nothing.
    /// </summary>
    void OnKeyEvent(KaboomButton.Button aun16Button)
    {
        // Direção Esquerda
        if (aun16Button == KaboomButton.Button.BUTTON_UP_PRESS)
        {
            this.m_KaboomButtons[KaboomButtons.Left].m_GetKey = true;
            this.SetOnKeyPressed(this.m_KaboomButtons[KaboomButtons.Left]);

        }
        else if (aun16Button == KaboomButton.Button.BUTTON_UP_RELEASE)
        {
            this.m_KaboomButtons[KaboomButtons.Left].m_GetKey = false;
            this.SetOnKeyReleased(this.m_KaboomButtons[KaboomButtons.Left]);
        }

        // Botão Select
        else if (aun16Button == KaboomButton.Button.BUTTON_SELECT_PRESS)
        {
            this.m_KaboomButtons[KaboomButtons.Select].m_GetKey = true;
            this.SetOnKeyPressed(this.m_KaboomButtons[KaboomButtons.Select]);
        }
        else if (aun16Button == KaboomButton.Button.BUTTON_SELECT_RELEASE)
        {
            this.m_KaboomButtons[KaboomButtons.Select].m_GetKey = false;
            this.SetOnKeyReleased(this.m_KaboomButtons[KaboomButtons.Select]);
        }

        // Direção Direita
        else if (aun16Button == KaboomButton.Button.BUTTON_DOWN_PRESS)
        {
            this.m_KaboomButtons[KaboomButtons.Right].m_GetKey = true;
            this.SetOnKeyPressed(this.m_KaboomButtons[KaboomButtons.Right]);
        }
        else if (aun16Button == KaboomButton.Button.BUTTON_DOWN_RELEASE)
        {
            this.m_KaboomButtons[KaboomButtons.Right].m_GetKey = false;
            this.SetOnKeyReleased(this.m_KaboomButtons[KaboomButtons.Right]);
        }

        //Botão Operador
        else if (aun16Button == KaboomButton.Button.BUTTON_OPERATOR_PRESS)
        {
            this.m_KaboomButtons[KaboomButtons.Operator].m_GetKey = true;
            this.SetOnKeyPressed(this.m_KaboomButtons[KaboomButtons.Operator]);
        }
        else if (aun16Button == KaboomButton.Button.BUTTON_OPERATOR_RELEASE)
        {
            this.m_KaboomButtons[KaboomButtons.Operator].m_GetKey = false;
            this.SetOnKeyReleased(this.m_KaboomButtons[KaboomButtons.Operator]);
        }
    }

    void PlaySound(string i_Sound)
    {
    }

    /// <summary>
    /// True on the frame either side button is pressed, by event or by keyboard.
    /// </summary>
    public bool GetLeftOrRightKeyDown()
    {
        return (this.GetLeftKeyDown() || this.GetRightKeyDown());
    }

    public bool GetSelectKeyDown()
    {
        return (this.m_KaboomButtons[KaboomButtons.Select].m_GetKeyDown || Input.GetKeyDown(m_SelectButton));
    }

    public bool GetLeftKeyDown()
    {
        // Left fires from the UP event, W or keypad 1; Right below mirrors it with the DOWN event,
        // the up arrow or keypad 3.
        return (this.m_KaboomButtons[KaboomButtons.Left].m_GetKeyDown || Input.GetKeyDown(m_Player1Up) || Input.GetKeyDown(m_OperatorUp));
    }
    public bool GetRightKeyDown()
    {
        return (this.m_KaboomButtons[KaboomButtons.Right].m_GetKeyDown || Input.GetKeyDown(m_Player2Up) || Input.GetKeyDown(m_OperatorDown));
    }
    public bool GetLeftKeyUp()
    {
        return (this.m_KaboomButtons[KaboomButtons.Left].m_GetKeyUp || Input.GetKeyUp(m_Player1Up) || Input.GetKeyUp(m_OperatorUp));
    }
    public bool GetRightKeyUp()
    {
        return (this.m_KaboomButtons[KaboomButtons.Right].m_GetKeyUp || Input.GetKeyUp(m_Player2Up) || Input.GetKeyUp(m_OperatorDown));
    }
    /// <summary>
    /// Down and Up reuse Right and Left, so the up arrow key counts as Down and W counts as Up.
    /// </summary>
    public bool GetDownKeyDown()
    {
        return this.GetRightKeyDown();
    }
    public bool GetUpKeyDown()
    {
        return this.GetLeftKeyDown();
    }

    public bool GetOperatorKeyDown()
    {
        // Operator fires from its own event or the O key.
        return (this.m_KaboomButtons[KaboomButtons.Operator].m_GetKeyDown || Input.GetKeyDown(m_OperatorButton));
    }
}
