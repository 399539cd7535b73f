/*
 * Integer ids that messages, object kinds and animations travel under. Msgs numbers its members
 * from a few fixed values and from a run that counts up from playSound, then maps many further
 * names onto those same numbers. MsgTypes, MessageTag, MessageTypes and SoundMsgs add small blocks
 * of their own and borrow Msgs values by name, while KeyActions and SystemMessages supply values
 * that Msgs borrows back. Most members take implicit values, so inserting or reordering one
 * renumbers everything after it in the same enum, and every alias that names a moved member.
 */
namespace Grodspelet
{
    /// <summary>
    /// Every message enum sends through the same MessagePasser, so all of them share one int
    /// space: a name listed at the end under another stands for the same message.
    /// </summary>
    public enum Msgs
    {
        // What an unassigned Message carries.
        ANY = 0,
        // Fixed values.
        stopSound = 54,
        /// <summary>
        /// restartWave (80) is also setHydroState and bossStart (81) is also bossMode, so a
        /// subscriber to either name receives both uses.
        /// </summary>
        restartWave = 80,
        bossStart = 81,
        padB = 93,
        padStart = 95,

        // Sound control, in the order AudioControl hands the ids to SoundControl.
        playSound = 100,
        /// <summary>
        /// Counted from playSound's 100: pauseSounds is 101, resumeSounds 102 and stopAllSounds
        /// 103.
        /// </summary>
        pauseSounds,
        resumeSounds,
        stopAllSounds,

        // World and waves.
        killMe,
        /// <summary>
        /// killMe just above is 104, and camPosition follows at 105. identityRemove,
        /// unregisterEnemy, die, EnemyKilled, deathComplete and MsgTypes.DeleteObject all equal
        /// killMe.
        /// </summary>
        camPosition,
        newWave,
        finishedWave,
        reachedBottom,
        bossDead,
        frogSaved,
        spawnHealthBubble,
        deathBubble,
        breatheBubble,
        breatheBubbleRed,
        spawnPoisonBubble,
        spawnPoisonBubbleBig,
        dropLegs,
        makeWaterRings,
        makeWaterRingsMini,
        turnToJelly,
        turnToPJelly,
        turnToPMoose,
        applyEffect,
        ceaseEffect,
        playerGotHit,
        animationFinished,
        collWithHealthBubble,
        collWithPlayer,
        collWithFrog,
        collWithJelly,
        collWithMoose,
        collWithPoisonBubble,
        pressBoost,
        exitGame,
        spawnProp,
        splash,
        addEnemy,
        addScore,
        revive,
        wake,
        resetEnemy,
        speedUp,
        fadeOut,
        startGame,
        quit,
        quitGame,
        pause,
        quitToMain,
        MAIN,
        setVolumeLevel,
        outputDebugMessage,

        // Keys, pad and player.
        keyLeft,
        /// <summary>
        /// The key run starts at keyLeft 152, so keyRight is 153, keyUp 154, keyDown 155 and
        /// keyEscape 156; adding a member anywhere above shifts all of them.
        /// </summary>
        keyRight,
        keyUp,
        keyDown,
        keyEscape,
        keyQ,
        keyRestart,
        rumble,
        rumbleTimer,
        boosted,
        startBoost,
        nearDeath,
        playerSuffocating,
        setLockHealthDecrease,
        setLockHealthIncrease,
        playerReviveAndCatch,
        PlayerComboMove,

        // Enemies and behaviours.
        activateBehaviours,
        SetActive,
        nullifyBubbleBoost,
        moveSpawnLine,
        startWhirlpoolSuck,
        endWhirlpoolSuck,
        grappled,
        poisoned,
        playerGrabbed,
        frogGrappled,
        PlayerGrappled,
        FrogGrappled,
        SenseWeirdPlay,
        converted,
        conversionFinished,
        collidingWithEnemy,
        removePropTongue,
        headStealComplete,
        UpdateSoundLoopedEffect,

        // Machines this program does not have: particles, overlay, tutorial.
        setParticlePos,
        /// <summary>
        /// setParticlePos is 188, so the last member, tutorialPostTutorial, is 199, and the
        /// implicit run spans 100 to 199.
        /// </summary>
        setParticleActive,
        setParticleInactive,
        screenShake,
        screenFlash,
        CameraShakeEvent,
        ShaderEditWiggle,
        ShaderChangeWiggle,
        TextImageText,
        startTutorial,
        tutorialNearEnd,
        tutorialPostTutorial,

        // The same messages under other names.
        identityRemove = killMe,
        unregisterEnemy = killMe,
        die = killMe,
        EnemyKilled = killMe,
        deathComplete = killMe,
        updateCamPosition = camPosition,
        respawn = newWave,
        lastEnemyDead = finishedWave,
        bossMode = bossStart,
        sendMooseWave = reachedBottom,
        glowOff = bossDead,
        setHydroState = restartWave,
        basicEnemyDied = frogSaved,
        spawnBubble = spawnHealthBubble,
        /// <summary>
        /// spawnBubble, spawnFrogBubble and spawnHealthBubble are all 111, so a subscriber to one
        /// gets every health bubble spawn, whichever name the sender used.
        /// </summary>
        spawnFrogBubble = spawnHealthBubble,
        enemyDied = deathBubble,
        breatheHealth = breatheBubble,
        breathePoison = breatheBubbleRed,
        playerPoison = spawnPoisonBubble,
        healthBubbleHit = spawnPoisonBubbleBig,
        spawnBubbleSurface = makeWaterRings,
        HeadStealTranslation = turnToJelly,
        bossHeadSteal = turnToJelly,
        MooseHeadStealTranslation = turnToPJelly,
        setShaderActive = applyEffect,
        setShaderInactive = ceaseEffect,
        blinkActivate = playerGotHit,
        keySpace = pressBoost,
        /// <summary>
        /// The stick axes take KeyActions' 14 and 15, outside Msgs' own blocks, so stick messages
        /// carry the input machines' numbers.
        /// </summary>
        leftStickX = KeyActions.leftStickX,
        leftStickY = KeyActions.leftStickY,
        /// <summary>
        /// PlaySong, startBossMusic and clipWave are all 100, the same message as playSound, so a
        /// subscriber to any of them receives all four uses.
        /// </summary>
        PlaySong = playSound,
        startBossMusic = playSound,
        clipWave = playSound,
        stopBossMusic = stopSound,
        pauseMusic = pauseSounds,
        continueMusic = resumeSounds,
        /// <summary>
        /// This takes SystemMessages.setPlaybackVariable, 1001, and UpdateSound, distanceToDeath
        /// and SoundMsgs.remapSound follow it to the same number.
        /// </summary>
        changeSoundEventParameters = MessageMachine.SystemMessages.setPlaybackVariable,
        UpdateSound = changeSoundEventParameters,
        distanceToDeath = changeSoundEventParameters,
    }

    /// <summary>
    /// MsgTypes counts 40 to 48, between KeyActions' 10 to 18 and Msgs' fixed 54. It then reuses
    /// Msgs' 104, 117 and 126.
    /// </summary>
    public enum MsgTypes
    {
        BossAttackJelly = 40,
        BubbleBreakSound,
        ChangeShader,
        FrogDeathSound,
        FrogDying,
        KnockbackFrog,
        MBossHurt,
        ResetShader,
        StartBossHurtAndOut,
        DeleteObject = Msgs.killMe,
        LegSpawn = Msgs.dropLegs,
        AnimationComplete = Msgs.animationFinished,
    }

    /// <summary>
    /// MessageTag owns 60 to 65. The COLL_ names reuse Msgs' collision ids 127 to 132, and
    /// SPAWN_RING is makeWaterRingsMini's 119.
    /// </summary>
    public enum MessageTag
    {
        COLL_BOSS = 60,
        COLL_PJELLY,
        COLL_PMOOSE,
        COLL_LEG,
        PLAY_SFX_HEALTH,
        PLAY_SFX_POISON,
        COLL_HEALTH = Msgs.collWithHealthBubble,
        COLL_PLAYER = Msgs.collWithPlayer,
        COLL_FROG = Msgs.collWithFrog,
        COLL_JELLY = Msgs.collWithJelly,
        COLL_MOOSE = Msgs.collWithMoose,
        COLL_POISON = Msgs.collWithPoisonBubble,
        ANIMATION_FINISHED = Msgs.animationFinished,
        SPAWN_RING = Msgs.makeWaterRingsMini,
    }

    public enum MessageTypes
    {
        PopScreen = 30,
        Exit = Msgs.exitGame,
    }

    /// <summary>
    /// The input machines' own ids: the keyboard's and the pad's add, remove and clear messages,
    /// and the pad stick's X and Y.
    /// </summary>
    public enum KeyActions
    {
        /// <summary>
        /// addKey starts at 10, which gives leftStickX 14, leftStickY 15 and Fullscreen 16. Msgs
        /// borrows the stick values, so reordering here renumbers those Msgs members too.
        /// </summary>
        addKey = 10,
        removeKey,
        clearKeys,
        clearPadButtons,
        leftStickX,
        leftStickY,
        Fullscreen,
        addPadButton,
        removePadButton,
    }

    public enum SoundMsgs
    {
        remapSound = Msgs.changeSoundEventParameters,
    }

    /// <summary>
    /// One member per object name in the config's Objects, Enemies and Players lists.
    /// </summary>
    public enum ObjectArt
    {
        /// <summary>
        /// na is 0, the default of an unset field. lowFrog (12) and lowfrog (13) are two distinct
        /// members, and player and Player both alias doodle, 1.
        /// </summary>
        na,
        doodle,
        bubbleSmall,
        bubbleSmallRed,
        bubbleMedium,
        bubbleBig,
        bubblePoison,
        bubblePoisonBig,
        splash,
        waterRings,
        waterRingsMini,
        frog,
        lowFrog,
        lowfrog,
        moose,
        fastMoose,
        pMoose,
        fastPMoose,
        lowPMoose,
        jelly,
        pJelly,
        jellyLeg,
        bossJelly,
        bossLayer,
        bossWhirl,
        bossStream,
        bossLeg1,
        bossLeg2,
        bossLeg3,
        bossLeg4,
        bossTentacleLeft,
        bossTentacleRight,
        bMooseHead,
        bMooseHead2,
        bMooseHead3,
        bMooseHead4,
        player = doodle,
        Player = doodle,
    }

    /// <summary>
    /// None is 0, so an unset field means no animation.
    /// </summary>
    public enum AnimationType
    {
        None,
        Idle,
        Paddle,
        Boost,
        Damage,
        Breathe,
        Surface,
        Dolphin,
        NearDeath,
        Death,
        Dying,
        TitleIdle,
        TitleDive,
        ConversionStart,
        Conversion,
        ConversionPart2,
        ConversionFinished,
        ConversionFinished2,
        Grapple,
        Grappled,
        Pulldown,
        PulledDown,
        Ascend,
    }

    public enum AnimationDir
    {
        None,
        Up,
        RightUp,
        Right,
        RightDown,
        Down,
        LeftDown,
        Left,
        LeftUp,
    }

    public enum Animations
    {
        /// <summary>
        /// knocked is Damage, 4.
        /// </summary>
        knocked = AnimationType.Damage,
    }
}
