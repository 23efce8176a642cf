/*
 * Maps an action type to the Character method that performs it. The numbered variants share their
 * base method. The webswing and webswing-drop families also store anchor positions on the
 * character before returning. They use the next obstacle's ghost for this character, and a
 * distance taken from the obstacle's override or from the difficulty manager for the type.
 */
using DRAVATRO;
using UnityEngine;

public class CharacterActions
{
	/// <summary>
	/// Returns a CharacterAction that can be run with Character.RunCharacterAction
	/// </summary>
	public static Character.CharacterAction PickCharacterAction(Character i_Character, eCharacterActionType i_CharacterActionType)
	{
		Character.CharacterAction characterAction = null;
		// Current and previous types are both set to the requested type, so after the call they
		// are equal.
		i_Character.CurrentActionType = i_CharacterActionType;
		// Types with no case (NONE, WEBSWING_ANIM_IN, WEBSWING_ANIM_OUT) leave the result null.
		switch (i_CharacterActionType)
		{
			case eCharacterActionType.CHANGE_LANE:
				characterAction = i_Character.ChangeLane;
				break;
			case eCharacterActionType.JUMP:
			case eCharacterActionType.JUMP_2:
			case eCharacterActionType.JUMP_3:
			case eCharacterActionType.JUMP_4:
            case eCharacterActionType.JUMP_5:
                characterAction = i_Character.Jump;
				break;
			case eCharacterActionType.SLIDE:
			case eCharacterActionType.SLIDE_2:
			case eCharacterActionType.SLIDE_3:
			case eCharacterActionType.SLIDE_4:
				characterAction = i_Character.Slide;
				break;
			case eCharacterActionType.WEBSWING_ROLL:
				characterAction = i_Character.RollFromWebswing;
				break;
			case eCharacterActionType.PUNCH:
				characterAction = i_Character.Punch;
				break;
			case eCharacterActionType.MOVE:
				characterAction = i_Character.Move;
				break;
			case eCharacterActionType.WEBSWING:
			case eCharacterActionType.WEBSWING_2:
			case eCharacterActionType.WEBSWING_3:
				// The swing base is the ghost position one unit lower.
				Vector3 webswingAnchorPosition = i_Character.NextObstacle.GetGhostById(i_Character.m_CharacterId).transform.position + Vector3.down;
				float webswingAnchorDistance;
				if (i_Character.NextObstacle.m_OverrideValue)
				{
					webswingAnchorDistance = i_Character.NextObstacle.m_WebswingAnchorDistance;
				}
				else
				{
					webswingAnchorDistance = DifficultyManager.Instance.GetWebSwingDropDistByType(i_CharacterActionType);
				}
				// The anchor sits d/2 ahead in z and d·√3/2 up, exactly d from the base at 60°
				// above horizontal; for d = 10 that is z + 5 and y + 8.66. X is forced to 0.
				float halfSwingAnchorDistance = webswingAnchorDistance * 0.5f;
				float anchorVerticalOffset = halfSwingAnchorDistance * Mathf.Sqrt(3);
				i_Character.WebswingRotationAnchorPosition = new Vector3(0, webswingAnchorPosition.y + anchorVerticalOffset,
																		webswingAnchorPosition.z + halfSwingAnchorDistance);
				characterAction = i_Character.Webswing;
				break;
			case eCharacterActionType.WEBSWING_DROP:
			case eCharacterActionType.WEBSWING_DROP_2:
			case eCharacterActionType.WEBSWING_DROP_3:
				// It counts as the first drop when the parent sits exactly at the stored drop
				// anchor.
				bool isFirstTimeWebSwingDrop = i_Character.transform.parent.position == i_Character.WebswingDropRotationAnchorPosition;
				Vector3 nextGhostLocation = i_Character.NextObstacle.GetGhostById(i_Character.m_CharacterId).transform.position;
				// First drop: the vector from the ghost to the drop anchor. Later drops: y and z
				// run from the swing anchor to the ghost, and x is copied from the swing anchor.
				Vector3 dropWebAnchorPosition =	isFirstTimeWebSwingDrop ?
					i_Character.WebswingDropRotationAnchorPosition - nextGhostLocation :
					new Vector3(i_Character.WebswingRotationAnchorPosition.x, nextGhostLocation.y - i_Character.WebswingRotationAnchorPosition.y,
					nextGhostLocation.z - i_Character.WebswingRotationAnchorPosition.z);
				float dropAnchorDist;
				if (i_Character.NextObstacle.m_OverrideValue)
				{
					dropAnchorDist = i_Character.NextObstacle.m_WebswingAnchorDistance;
				}
				else
				{
					dropAnchorDist = DifficultyManager.Instance.GetWebSwingDropDistByType(i_CharacterActionType);
				}
				// Normalising then scaling gives that direction at length dropAnchorDist; a zero
				// vector would normalise to zero.
				i_Character.WebswingDropRotationAnchorPosition = dropWebAnchorPosition.normalized * dropAnchorDist;
				characterAction = i_Character.WebswingDrop;
				break;
			case eCharacterActionType.ROTATE_WORLD_TO_FREEFALL:
				characterAction = i_Character.CallRotateToFreefall;
				break;
			case eCharacterActionType.ROTATE_WORLD_TO_HORIZONTAL:
				characterAction = i_Character.CallRotateToHorizontal;
				break;
			case eCharacterActionType.ROTATE_WORLD_TO_LEFT:
				characterAction = i_Character.CallRotateToLeft;
				break;
			case eCharacterActionType.ROTATE_WORLD_TO_RIGHT:
				characterAction = i_Character.CallRotateToRight;
				break;
		}
		i_Character.PreviousActionType = i_CharacterActionType;
		return characterAction;
	}
	/// <summary>
	/// List the action types supported by this character
	/// </summary>
	public enum eCharacterActionType
	{
		NONE,
		CHANGE_LANE,
		MOVE,
		JUMP,
		SLIDE,
		PUNCH,
		WEBSWING,
		ROTATE_WORLD_TO_FREEFALL,
		ROTATE_WORLD_TO_HORIZONTAL,
		ROTATE_WORLD_TO_RIGHT,
		ROTATE_WORLD_TO_LEFT,
		WEBSWING_2,
		WEBSWING_3,
		WEBSWING_DROP,
		WEBSWING_DROP_2,
		WEBSWING_DROP_3,
		WEBSWING_ROLL,
		JUMP_2,
		JUMP_3,
		JUMP_4,
		WEBSWING_ANIM_IN,
		WEBSWING_ANIM_OUT,
		SLIDE_2,
		SLIDE_3,
		SLIDE_4,
		JUMP_5,
	}
}
