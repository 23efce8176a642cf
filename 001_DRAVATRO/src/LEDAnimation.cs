/*
 * Holds an LED animation as a list of per-light colour sequences, each also kept as a byte list of
 * three bytes (red, green, blue) per keyframe. Sequences are either filled with DefaultColor or
 * copied from colours. The animation-level Clone deep-copies another animation by building each
 * sequence at the source length and then overwriting its entries. GetKeyFrame reads one keyframe
 * index across all sequences and gathers the matching bytes into a shared pixel array that
 * playback code sends to a channel.
 */
using System.Collections.Generic;
using static LedControllerLib.LedProtocolTypes;
using UnityEngine;


[System.Serializable]
public class LEDAnimation : ScriptableObject
{
    [System.Serializable]
    public class LEDAnimationSequence
    {
        /// <summary>
        /// Colour per keyframe; entry j maps to bytes 3j, 3j+1 and 3j+2 of the byte list, and the
        /// constructor and Clone keep the two lists in step.
        /// </summary>
        public List<Color> m_LEDAnimationSequence;
        public List<byte> m_LedAnimationSequenceByte = new List<byte>();

        public LEDAnimationSequence(int i_Amount)
        {
            m_LEDAnimationSequence = new List<Color>();
            for (int i = 0; i < i_Amount; ++i)
            {
                m_LEDAnimationSequence.Add(DefaultColor);
                // Components are scaled by 255 and truncated by the cast, so 0.5 gives 127, not
                // 128.
                m_LedAnimationSequenceByte.Add((byte) (DefaultColor.r*255f));
                m_LedAnimationSequenceByte.Add((byte) (DefaultColor.g*255f));
                m_LedAnimationSequenceByte.Add((byte) (DefaultColor.b*255f));
            }
        }

        public void Clone(List<Color> i_Color)
        {
            m_LEDAnimationSequence = new List<Color>(i_Color.Count);
            // Fresh lists replace the old ones, so a sequence that had a different length takes on
            // the source's length.
            m_LedAnimationSequenceByte = new List<byte>(i_Color.Count * 3);
            for (int i = 0; i < i_Color.Count; ++i)
            {
                m_LEDAnimationSequence.Add(i_Color[i]);
                m_LedAnimationSequenceByte.Add((byte) (i_Color[i].r*255f));
                m_LedAnimationSequenceByte.Add((byte) (i_Color[i].g*255f));
                m_LedAnimationSequenceByte.Add((byte) (i_Color[i].b*255f));
            }
        }
    }

    /// <summary>
    /// Scratch value reused by GetKeyFrame to build each pixel before it is stored in the keyframe
    /// array.
    /// </summary>
    private PixelTy m_Pixel;
    public List<LEDAnimationSequence> m_LEDAnimation;
    /// <summary>
    /// Fixed at 200 slots, one per light sequence, and returned by reference from every GetKeyFrame
    /// call.
    /// </summary>
    private PixelTy[] m_Keyframes = new PixelTy[200];
    /// <summary>
    /// Seconds each keyframe is shown; playback adds it to its countdown timer after each step.
    /// </summary>
    public float m_DelayBetweenKeyFrame = 1f;

    public static Color DefaultColor = Color.black;

    public LEDAnimation()
    {
        m_LEDAnimation = new List<LEDAnimationSequence>();
        m_DelayBetweenKeyFrame = 1f;
    }

    public void Clone(LEDAnimation i_Animation)
    {
        // A null source leaves this animation unchanged, including its delay.
        if (i_Animation == null)
        {
            return;
        }
        m_DelayBetweenKeyFrame = i_Animation.m_DelayBetweenKeyFrame;
        m_LEDAnimation = new List<LEDAnimationSequence>();
        if (i_Animation != null && i_Animation.m_LEDAnimation != null)
        {
            for (int i = 0; i < i_Animation.m_LEDAnimation.Count; ++i)
            {
                if (i_Animation.m_LEDAnimation[i] != null && i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence != null)
                {
                    // The new sequence is pre-filled with DefaultColor at the source length so the
                    // loop below can assign by index.
                    m_LEDAnimation.Add(new LEDAnimationSequence(i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence.Count));
                }
                else
                {
                    m_LEDAnimation.Add(new LEDAnimationSequence(0));
                }
                // Bounded by the copy, so an entry left empty above copies nothing.
                for (int j = 0; j < m_LEDAnimation[i].m_LEDAnimationSequence.Count; ++j)
                {
                    m_LEDAnimation[i].m_LEDAnimationSequence[j] = i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence[j];
                    m_LEDAnimation[i].m_LedAnimationSequenceByte[j * 3] = (byte) (i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence[j].r * 255f);
                    m_LEDAnimation[i].m_LedAnimationSequenceByte[j * 3 + 1] = (byte) (i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence[j].g * 255f);
                    m_LEDAnimation[i].m_LedAnimationSequenceByte[j * 3 + 2] = (byte) (i_Animation.m_LEDAnimation[i].m_LEDAnimationSequence[j].b * 255f);
                }
            }
        }
    }

    public PixelTy[] GetKeyFrame(int i_KeyFrameIndex)
    {
        // Keyframe k lives at bytes 3k to 3k+2 of each byte list; for k = 4 these are 12, 13 and
        // 14.
        int indexRed = i_KeyFrameIndex * 3;
        int indexGreen = (i_KeyFrameIndex * 3) + 1;
        int indexBlue = (i_KeyFrameIndex * 3) + 2;
        int lightIndex = 0;
        for (int i = 0; i < m_LEDAnimation.Count; ++i)
        {
            // Sequences that are null or too short for this keyframe are skipped without advancing
            // lightIndex, so later lights shift down a slot.
            if (m_LEDAnimation[i] != null 
                && m_LEDAnimation[i].m_LEDAnimationSequence != null
                && m_LEDAnimation[i].m_LEDAnimationSequence.Count > i_KeyFrameIndex)
            {
                m_Pixel.un8Red = m_LEDAnimation[i].m_LedAnimationSequenceByte[indexRed];
                m_Pixel.un8Grn = m_LEDAnimation[i].m_LedAnimationSequenceByte[indexGreen];
                m_Pixel.un8Blue = m_LEDAnimation[i].m_LedAnimationSequenceByte[indexBlue];
                m_Keyframes[lightIndex++] = m_Pixel;
            }
        }
        // The same array comes back on every call, so each call overwrites the previous result,
        // and slots past the lights written this time keep what an earlier call left there.
        return m_Keyframes;
    }

}
