namespace DRAVATRO_Audio
{
    /// <summary>
    /// Every sound of the game. The member names are also the sound names that animation events
    /// pass to AudioManager.Play(string) and the clip names under Resources/Audio, so never rename
    /// them. Names starting with amb_ or mus_, or ending with _loop, loop until stopped.
    /// </summary>
    public enum AudioID_Global
    {
        amb_boss,
        amb_freefall,
        amb_menu,
        amb_run,
        amb_webswing,
        bossfight_attack_fail,
        bossfight_attack_prompt,
        bossfight_attack_success,
        bossfight_kick_impact,
        bossfight_punch_impact,
        chr_enemy_attack,
        chr_enemy_hurt,
        chr_sm_fast_corner,
        chr_vulture_laser,
        chr_vulture_laser_intro,
        chr_vulture_laser_shot,
        fx_success_01_good,
        fx_success_02_great,
        fx_success_03_awesome,
        mus_gameplay,
        mus_gameplay_boss,
        mus_menu,
        obj_beam_idle_loop,
        obj_beam_spawn,
        obj_obstacle_explode,
        obj_ring_appear,
        obj_ring_pass,
        ui_buttons_slide_in,
        ui_countdown,
        ui_credit_enough,
        ui_credit_insert,
        ui_mission_success,
        ui_play_beep,
        ui_startgame,
        ui_tickets_won,
        ui_tickets_won_bonus,
        ui_tutorial_idle,
        vo_sm_jump,
        vo_sm_swinglaunch_vulture,
        vo_sm_taunt_prefight,
        vo_vulture_attacked,
        vo_vulture_flee,
        vo_vulture_taunt_prefight,
        vo_vulture_taunt_pursuit,
    }
}
