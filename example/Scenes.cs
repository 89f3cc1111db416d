/*
 * Builds each scene in code. Register ties a scene name to a builder method. Each builder creates
 * GameObjects, adds the game's components and fills their serialized fields through Set, which
 * reaches private fields by reflection. Helpers such as Make, Art, Text, Slider and Button create
 * the common pieces and return the component that a caller then hands to Set. The Game scene draws
 * on one Assets instance, made on its first load and held in a static field, so forms, weapons,
 * catalogs and prefabs stay the same objects on later loads. In every builder a component is added
 * before its fields are set, and anything a later Set refers to is made first.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds, from the game's own components, what the Unity scenes and prefabs held. Prefabs and
/// assets are made once and kept across scene loads, as Unity keeps its assets.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer indices for walls, enemies and the player. Mask turns one into a bit mask: EnemyLayer
    /// 9 gives 1 &lt;&lt; 9 = 512.
    /// </summary>
    public const int WallLayer = 8;
    public const int EnemyLayer = 9;
    public const int PlayerLayer = 10;

    /// <summary>
    /// Null until the first Game load builds it; every later Game load reuses it.
    /// </summary>
    private static Assets assets;

    public static void Register()
    {
        // These names are the ones scenes are loaded by, as used by Program's LoadScene call and
        // its first argument.
        SceneManager.AddScene("MainMenu", MainMenu);
        SceneManager.AddScene("Game", Game);
        SceneManager.AddScene("DropdownSample", DropdownSample);
    }

    /// <summary>
    /// Sets a field as Unity's deserialiser does, private [SerializeField] ones included.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // Walks from the runtime type up through its base types with DeclaredOnly, because
        // GetField does not return private fields declared on a base type. If a name repeats, the
        // most derived match wins.
        for (System.Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(
                field,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

            if (info != null)
            {
                // SetValue throws if the value does not fit the field's type, so a wrong type
                // fails while the scene is being built.
                info.SetValue(target, value);
                return;
            }
        }

        // A misspelled field name fails here, at build time, instead of leaving the field empty.
        throw new System.ArgumentException($"{target.GetType().Name} has no field {field}");
    }

    // ---- MainMenu ----

    private static void MainMenu()
    {
        // The menu scene gets no Assets and no player, only a camera, the audio managers and the
        // menu UI.
        Camera("Main Camera");
        Audio();

        GameObject canvas = Make("Canvas");
        MainMenuUI menu = canvas.AddComponent<MainMenuUI>();
        Button(canvas, "Play", menu.Play);
        Button(canvas, "Settings", menu.OpenSettings);
        Button(canvas, "Quit", menu.Quit);

        // The settings panel sits under the canvas, and the menu receives it through
        // settingsPanel; its Close button calls back into the menu.
        GameObject settings = Make("SettingsPanel", canvas);
        AudioSettingsUI audioSettings = settings.AddComponent<AudioSettingsUI>();
        // Slider creates the control and returns it, so each of these lines both makes one control
        // and wires it into the settings UI.
        Set(audioSettings, "musicSlider", Slider(settings, "Music"));
        Set(audioSettings, "sfxSlider", Slider(settings, "SFX"));
        Button(settings, "Close", menu.CloseSettings);
        Set(menu, "settingsPanel", settings);

        GameObject link = Make("Link", canvas);
        OpenLinkButton opener = link.AddComponent<OpenLinkButton>();
        Set(opener, "url", "https://example.org/origami-dungeon");
        // This Button overload makes no new object; it turns Link itself into the button.
        Button(link, opener.OpenLink);
    }

    // ---- DropdownSample ----

    private static void DropdownSample()
    {
        GameObject canvas = Make("Canvas");
        // The sample's text field gets an empty label, and both dropdowns are handed to the sample
        // after their options are filled.
        DropdownSample sample = canvas.AddComponent<DropdownSample>();
        Set(sample, "text", Text(canvas, "Text", ""));

        TMP_Dropdown plain = Make("Dropdown", canvas).AddComponent<TMP_Dropdown>();
        // Both dropdowns get the same three options, so indices 0 to 2 pick Option A to Option C.
        Options(plain);

        GameObject withPlaceholder = Make("DropdownWithPlaceholder", canvas);
        TMP_Dropdown chosen = withPlaceholder.AddComponent<TMP_Dropdown>();
        Options(chosen);
        // TMP_Dropdown clamps its value at 0 unless a placeholder is set. The placeholder
        // therefore has to come first for the -1 below, meaning nothing picked, to hold.
        chosen.placeholder = Text(withPlaceholder, "Placeholder", "Pick one...");
        chosen.value = -1;

        Set(sample, "dropdownWithoutPlaceholder", plain);
        Set(sample, "dropdownWithPlaceholder", chosen);
        Button(canvas, "Submit", sample.OnButtonClick);
    }

    private static void Options(TMP_Dropdown dropdown)
    {
        dropdown.options.Add(new TMP_Dropdown.OptionData("Option A"));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Option B"));
        dropdown.options.Add(new TMP_Dropdown.OptionData("Option C"));
    }

    // ---- Game ----

    private static void Game()
    {
        // Built on the first Game load only. Player, the StageManager and the generator below all
        // read from it, so this step must come first.
        if (assets == null)
            assets = new Assets();

        Camera camera = Camera("Main Camera");
        // A size of 4 gives a view 8 units tall and, at 16:9, about 14.2 wide, which covers a 14
        // by 8 room.
        camera.orthographicSize = 4f;
        camera.gameObject.AddComponent<CamController>();
        // The paper filter is a child of the camera, so it moves with it; the scaler is given the
        // camera and this single filter.
        Transform filter = Make("PaperFilter", camera.gameObject).transform;
        Art(filter.gameObject, "paper filter");
        CameraFilterScaler scaler = camera.gameObject.AddComponent<CameraFilterScaler>();
        Set(scaler, "targetCamera", camera);
        Set(scaler, "filters", new[] { filter });

        // The MusicManager is kept so the StageManager can be given it below.
        MusicManager music = Audio();
        Player();

        GameObject canvas = Make("Canvas");
        GameObject tutorial = Make("Tutorial", canvas);
        Text(tutorial, "TutorialText", "WASD: move   Click: attack   E: use");

        ScreenFader fader = Make("Fader", canvas).AddComponent<ScreenFader>();
        Set(fader, "canvasGroup", fader.gameObject.AddComponent<CanvasGroup>());

        StageManager stages = Make("StageManager").AddComponent<StageManager>();
        DungeonGenerator generator = Make("DungeonGenerator").AddComponent<DungeonGenerator>();
        // ToArray copies the shared list, so the generator gets its own array of the same room
        // templates.
        Set(generator, "roomPrefabs", assets.rooms.ToArray());
        Set(stages, "dungeonGenerator", generator);
        Set(stages, "cameraFilterScaler", scaler);
        Set(stages, "portalPrefab", assets.portal);
        // Boss rooms go in zone order: index 0 for zone 1, 1 for zone 2 and 2 for zone 3.
        Set(stages, "zone1BossRoomPrefab", assets.bossRooms[0]);
        Set(stages, "zone2BossRoomPrefab", assets.bossRooms[1]);
        Set(stages, "zone3BossRoomPrefab", assets.bossRooms[2]);
        Set(stages, "musicManager", music);
        Set(stages, "screenFader", fader);
        Set(stages, "tutorialPanel", tutorial);

        // The HUD is built after the StageManager because its progress bar is wired to it.
        Hud(canvas, stages);
        Results(canvas);
        Pause(canvas);
        FormComparison(canvas);
        WeaponComparison(canvas);
    }

    private static void Player()
    {
        // PlayerLayer is the layer that the frog's and the bosses' player masks test against.
        GameObject player = Make("Player");
        player.tag = "Player";
        player.layer = PlayerLayer;
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CircleCollider2D>().radius = 0.35f;

        // Body and the weapon pivots hang under Facing, so turning Facing turns the figure and its
        // sword together.
        Transform facing = Make("Facing", player).transform;
        SpriteRenderer body = Art(Make("Body", facing.gameObject), "paper figure");
        Set(body.gameObject.AddComponent<SimpleCharacterAnimation>(), "visualRoot", body.transform);

        Transform weaponPivot = Make("WeaponPivot", facing.gameObject).transform;
        GameObject swordPivot = Make("SwordPivot", weaponPivot.gameObject);
        SpriteRenderer sword = Art(Make("Sword", swordPivot), "paper sword");
        Transform attackPoint = Make("AttackPoint", swordPivot).transform;
        // SwordAttack sits on the sword pivot, and its enemy mask limits hits to EnemyLayer.
        SwordAttack attack = swordPivot.AddComponent<SwordAttack>();
        Set(attack, "swordPivot", swordPivot.transform);
        Set(attack, "attackPoint", attackPoint);
        Set(attack, "enemyLayer", Mask(EnemyLayer));

        // Health flashes the body sprite and uses the particle prefab shared through Assets.
        Health health = player.AddComponent<Health>();
        Set(health, "flashSprites", new[] { body });
        Set(health, "damageParticlesPrefab", assets.particles);

        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        Set(movement, "facingRoot", facing);

        // The form controller is handed the movement, health, sprite and weapon pivot made above,
        // which is why it is added after them.
        PlayerFormController forms = player.AddComponent<PlayerFormController>();
        Set(forms, "startingForm", assets.startingForm);
        Set(forms, "playerSprite", body);
        Set(forms, "movement", movement);
        Set(forms, "health", health);
        Set(forms, "weaponPivot", weaponPivot);

        // The sword renderer serves both as weaponSprite and, through its transform, as
        // weaponVisual.
        PlayerWeaponController weapons = player.AddComponent<PlayerWeaponController>();
        Set(weapons, "startingWeapon", assets.startingWeapon);
        Set(weapons, "weaponSprite", sword);
        Set(weapons, "weaponVisual", sword.transform);
        Set(weapons, "swordAttack", attack);

        player.AddComponent<PlayerFootsteps>();
    }

    private static void Hud(GameObject canvas, StageManager stages)
    {
        // Slider and Text create children of HealthBar and return them, so each control is wired
        // into PlayerHealthUI as it is made.
        GameObject healthBar = Make("HealthBar", canvas);
        PlayerHealthUI health = healthBar.AddComponent<PlayerHealthUI>();
        Set(health, "healthSlider", Slider(healthBar, "Health"));
        Set(health, "healthText", Text(healthBar, "HealthText", ""));

        GameObject progressBar = Make("StageProgress", canvas);
        StageProgressUI progress = progressBar.AddComponent<StageProgressUI>();
        Set(progress, "stageManager", stages);
        Set(progress, "progressSlider", Slider(progressBar, "Progress"));
    }

    private static void Results(GameObject canvas)
    {
        GameObject root = Make("GameResult", canvas);
        GameResultUI result = root.AddComponent<GameResultUI>();

        // Only the lose panel has a Reached label; both panels get the same three buttons from
        // ResultButtons.
        GameObject lose = Make("LosePanel", root);
        Text(lose, "LoseTitle", "You were torn apart");
        Set(result, "reachedText", Text(lose, "Reached", ""));
        ResultButtons(lose, result);

        GameObject victory = Make("VictoryPanel", root);
        Text(victory, "VictoryTitle", "You folded into a human!");
        ResultButtons(victory, result);

        Set(result, "losePanel", lose);
        Set(result, "victoryPanel", victory);
    }

    private static void ResultButtons(GameObject panel, GameResultUI result)
    {
        Button(panel, "Restart", result.Restart);
        Button(panel, "MainMenu", result.MainMenu);
        Button(panel, "Quit", result.Quit);
    }

    private static void Pause(GameObject canvas)
    {
        GameObject root = Make("PauseMenu", canvas);
        PauseMenuUI pause = root.AddComponent<PauseMenuUI>();
        // The Pause button sits on the root, outside PausePanel, so showing or hiding the panel
        // leaves the button in place.
        Button(root, "Pause", pause.OpenPause);

        GameObject panel = Make("PausePanel", root);
        Button(panel, "Resume", pause.Resume);
        Button(panel, "Restart", pause.Restart);
        Button(panel, "MainMenu", pause.MainMenu);
        Set(pause, "pausePanel", panel);
    }

    private static void FormComparison(GameObject canvas)
    {
        GameObject root = Make("InstructionComparison", canvas);
        InstructionComparisonUI ui = root.AddComponent<InstructionComparisonUI>();
        GameObject panel = Make("InstructionPanel", root);
        Set(ui, "panel", panel);

        // Field names are built as side plus suffix and object names as title plus suffix. For
        // side 'new', the field is newHealthArrow and the object is NewHealthArrow. Set throws if
        // InstructionComparisonUI lacks any of these fields.
        foreach (string side in new[] { "current", "new" })
        {
            string title = side == "current" ? "Current" : "New";
            Set(ui, side + "Name", Text(panel, title + "Name", ""));
            Set(ui, side + "Image", Image(panel, title + "Image"));

            // The health and speed labels and arrows sit under their own stats object, which the
            // UI also receives as currentStatsRoot or newStatsRoot.
            GameObject stats = Make(title + "Stats", panel);
            Set(ui, side + "StatsRoot", stats);
            Set(ui, side + "Health", Text(stats, title + "Health", ""));
            Set(ui, side + "Speed", Text(stats, title + "Speed", ""));
            Set(ui, side + "HealthArrow", Image(stats, title + "HealthArrow"));
            Set(ui, side + "SpeedArrow", Image(stats, title + "SpeedArrow"));
        }

        Button(panel, "Accept", ui.Accept);
        // The UI receives the Decline button's GameObject, not the Button component.
        Set(ui, "declineButton", Button(panel, "Decline", ui.Decline).gameObject);
    }

    private static void WeaponComparison(GameObject canvas)
    {
        GameObject root = Make("WeaponComparison", canvas);
        WeaponComparisonUI ui = root.AddComponent<WeaponComparisonUI>();
        GameObject panel = Make("WeaponPanel", root);
        Set(ui, "panel", panel);

        foreach (string side in new[] { "current", "new" })
        {
            string title = side == "current" ? "Current" : "New";
            Set(ui, side + "Name", Text(panel, title + "WeaponName", ""));
            Set(ui, side + "Image", Image(panel, title + "WeaponImage"));

            // Three stats per side give six more fields per side, for example currentAttackSpeed
            // and currentAttackSpeedArrow. Unlike in the form panel, these sit directly on the
            // panel.
            foreach (string stat in new[] { "Damage", "Range", "AttackSpeed" })
            {
                Set(ui, side + stat, Text(panel, title + stat, ""));
                Set(ui, side + stat + "Arrow", Image(panel, title + stat + "Arrow"));
            }
        }

        Button(panel, "Accept", ui.Accept);
        Button(panel, "Decline", ui.Decline);

        // This panel has no Start of its own to hide it, so the scene saves it hidden.
        panel.SetActive(false);
    }

    // ---- shared pieces ----

    private static Camera Camera(string name)
    {
        // Tagged MainCamera so Camera.main finds it. A z of -10 puts it in front of the sprites,
        // which Make leaves at z 0.
        GameObject cameraObject = Make(name);
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        return cameraObject.AddComponent<Camera>();
    }

    /// <summary>
    /// Every scene that calls this gets its own music and effect managers, with clips made fresh on
    /// each call.
    /// </summary>
    private static MusicManager Audio()
    {
        MusicManager music = Make("MusicManager").AddComponent<MusicManager>();
        Set(music, "menuMusic", Clip("menu theme", 60f));
        Set(music, "zone1Music", Clip("zone 1 theme", 60f));
        Set(music, "zone2Music", Clip("zone 2 theme", 60f));
        Set(music, "zone3Music", Clip("zone 3 theme", 60f));
        Set(music, "bossMusic", Clip("boss theme", 60f));

        SFXManager sfx = Make("SFXManager").AddComponent<SFXManager>();
        Set(sfx, "hitClips", new[] { Clip("swing", 0.2f) });
        Set(sfx, "damageClips", new[] { Clip("hurt", 0.3f) });
        Set(sfx, "footstepClips", new[] { Clip("step 1", 0.15f), Clip("step 2", 0.15f) });
        Set(sfx, "projectileClip", Clip("paper throw", 0.2f));
        Set(sfx, "glueClip", Clip("glue", 0.3f));
        Set(sfx, "portalAppearClip", Clip("portal appear", 0.5f));
        Set(sfx, "transitionClip", Clip("transition", 0.5f));
        Set(sfx, "rebuildClip", Clip("rebuild", 0.6f));
        Set(sfx, "uiClickClip", Clip("click", 0.1f));
        return music;
    }

    private static AudioClip Clip(string name, float seconds)
    {
        // The sample count is seconds times 44100: 0.2 s gives 8820 samples of one channel at
        // 44100 Hz, not streamed.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    public static LayerMask Mask(int layer)
    {
        // The int converts to a LayerMask with a single bit set; layer 8 gives 256.
        return 1 << layer;
    }

    private static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        GameObject made = new GameObject(name);

        // With worldPositionStays false the local transform is kept, and the next line overwrites
        // it. So x and y are relative to the parent, and z is always 0.
        if (parent != null)
            made.transform.SetParent(parent.transform, false);

        made.transform.localPosition = new Vector3(x, y, 0f);
        return made;
    }

    private static SpriteRenderer Art(GameObject target, string sprite)
    {
        SpriteRenderer renderer = target.AddComponent<SpriteRenderer>();
        renderer.sprite = new Sprite(sprite);
        return renderer;
    }

    private static TextMeshProUGUI Text(GameObject parent, string name, string text)
    {
        TextMeshProUGUI label = Make(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Slider Slider(GameObject parent, string name)
    {
        return Make(name, parent).AddComponent<Slider>();
    }

    private static Image Image(GameObject parent, string name)
    {
        return Make(name, parent).AddComponent<Image>();
    }

    private static Button Button(GameObject parent, string name, UnityAction onClick)
    {
        // Makes a new child with the given name and turns it into a button.
        return Button(Make(name, parent), onClick);
    }

    private static Button Button(GameObject target, UnityAction onClick)
    {
        // No Button is added here. The lookup relies on target having a Button once UIButtonSFX is
        // on it.
        target.AddComponent<UIButtonSFX>();
        Button button = target.GetComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    // ---- prefabs and assets ----

    /// <summary>
    /// Forms, weapons, catalogs and prefabs. The prefabs sit under an inactive holder, so they
    /// never wake.
    /// </summary>
    private sealed class Assets
    {
        /// <summary>
        /// One room template per door mask, filled in by the constructor.
        /// </summary>
        public readonly List<RoomTemplate> rooms = new List<RoomTemplate>();
        /// <summary>
        /// The boss rooms for zones 1 to 3, by index.
        /// </summary>
        public readonly BossRoomController[] bossRooms = new BossRoomController[3];
        public readonly OrigamiForm startingForm;
        public readonly WeaponData startingWeapon;
        public readonly ParticleSystem particles;
        public readonly GameObject portal;

        /// <summary>
        /// An inactive object kept across loads; every prefab is made under it.
        /// </summary>
        private readonly GameObject holder;
        /// <summary>
        /// Shared by every room's EnemySpawner.
        /// </summary>
        private readonly EnemyCatalog enemies;
        /// <summary>
        /// Shared by every RewardSpawner, in normal rooms and boss rooms alike.
        /// </summary>
        private readonly RewardCatalog rewards;
        private readonly PaperProjectile projectile;

        public Assets()
        {
            // The holder goes inactive before any prefab is added. DontDestroyOnLoad then keeps
            // it, with its children, through scene loads.
            holder = new GameObject("Prefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);

            // Particles and the projectile come first because EnemyHealth, the Shooter and the
            // Scorpion use them while the enemy catalog is built.
            particles = Prefab("DamageParticles").AddComponent<ParticleSystem>();
            projectile = Projectile();
            portal = Portal();

            // The arguments are name, max health, move speed, weapon offset and tier.
            startingForm = Form("Paper", 3, 5f, new Vector2(0.3f, -0.1f), 0);
            startingWeapon = Weapon("Paper Sword", 1, 0.35f, 0.65f, 75f, new Vector2(0.3f, 0.4f));

            enemies = ScriptableObject.CreateInstance<EnemyCatalog>();
            // Each entry has a cost and the range of zones it may spawn in; the scorpion spawns
            // only from zone 2 on.
            enemies.enemies = new List<EnemySpawnEntry>
            {
                new EnemySpawnEntry { prefab = Frog(), cost = 1, minZone = 1, maxZone = 3 },
                new EnemySpawnEntry { prefab = Shooter(), cost = 2, minZone = 1, maxZone = 3 },
                new EnemySpawnEntry { prefab = Scorpion(), cost = 3, minZone = 2, maxZone = 3 }
            };

            rewards = ScriptableObject.CreateInstance<RewardCatalog>();
            rewards.rewards = new List<RewardEntry>();
            // Form and weapon rewards carry a tier from 1 to 3, and the heal below has tier 0.
            Reward(FormPickup(Form("Crane", 4, 5.5f, new Vector2(0.35f, 0f), 1)), RewardType.OrigamiInstruction, 1);
            Reward(FormPickup(Form("Boat", 5, 4.5f, new Vector2(0.25f, -0.2f), 1)), RewardType.OrigamiInstruction, 1);
            Reward(FormPickup(Form("Fox", 5, 6f, new Vector2(0.4f, 0f), 2)), RewardType.OrigamiInstruction, 2);
            Reward(FormPickup(Form("Frog", 6, 5f, new Vector2(0.3f, 0.1f), 2)), RewardType.OrigamiInstruction, 2);
            Reward(FormPickup(Form("Dragon", 7, 6.5f, new Vector2(0.5f, 0.1f), 3)), RewardType.OrigamiInstruction, 3);
            Reward(WeaponPickup(Weapon("Spear", 1, 0.5f, 0.5f, 40f, new Vector2(0.9f, 0.2f))), RewardType.WeaponInstruction, 1);
            Reward(WeaponPickup(Weapon("Dagger", 1, 0.2f, 0.5f, 90f, new Vector2(0.2f, 0.2f))), RewardType.WeaponInstruction, 1);
            Reward(WeaponPickup(Weapon("Axe", 2, 0.6f, 0.7f, 100f, new Vector2(0.4f, 0.4f))), RewardType.WeaponInstruction, 2);
            Reward(WeaponPickup(Weapon("Scythe", 3, 0.7f, 0.9f, 120f, new Vector2(0.5f, 0.5f))), RewardType.WeaponInstruction, 3);
            Reward(HealPickup(), RewardType.Heal, 0);

            // The human form is marked final. Its pickup goes only to the third boss room and
            // never into the reward catalog.
            OrigamiForm human = Form("Human", 10, 6f, new Vector2(0.3f, 0f), 0);
            Scenes.Set(human, "finalForm", true);
            GameObject humanInstruction = FormPickup(human);

            // Each DoorMask value from Top up to, but not including, 15 gets its own room.
            for (DoorMask mask = DoorMask.Top; mask < (DoorMask)15; mask++)
                rooms.Add(Room(mask));

            // The first and third boss rooms hold the boar, and the second holds the mantis.
            bossRooms[0] = BossRoom("BossRoom1", true, null);
            bossRooms[1] = BossRoom("BossRoom2", false, null);
            bossRooms[2] = BossRoom("BossRoom3", true, humanInstruction);
        }

        private GameObject Prefab(string name)
        {
            return Make(name, holder);
        }

        private OrigamiForm Form(string name, int health, float speed, Vector2 weaponOffset, int tier)
        {
            OrigamiForm form = ScriptableObject.CreateInstance<OrigamiForm>();
            form.name = name;
            form.formName = name;
            form.sprite = new Sprite(name.ToLowerInvariant() + " figure");
            form.previewSprite = new Sprite(name.ToLowerInvariant() + " preview");
            form.maxHealth = health;
            form.moveSpeed = speed;
            form.weaponOffset = weaponOffset;
            // Fox at tier 2 reads 'A tier 2 fold.', while a tier 0 form such as Paper just reads
            // 'Paper'.
            form.description = tier == 0 ? name : $"A tier {tier} fold.";
            return form;
        }

        private WeaponData Weapon(string name, int damage, float cooldown, float radius, float swing, Vector2 offset)
        {
            WeaponData weapon = ScriptableObject.CreateInstance<WeaponData>();
            weapon.name = name;
            weapon.weaponName = name;
            weapon.sprite = new Sprite(name.ToLowerInvariant());
            weapon.previewSprite = new Sprite(name.ToLowerInvariant() + " preview");
            weapon.damage = damage;
            weapon.cooldown = cooldown;
            weapon.attackRadius = radius;
            weapon.swingAngle = swing;
            weapon.attackPointOffset = offset;
            // Scale grows with the attack radius around 0.65. The Paper Sword's 0.65 gives 1, the
            // Scythe's 0.9 gives 1.25 and the Dagger's 0.5 gives 0.85; z stays 1.
            weapon.weaponScale = new Vector3(1f + radius - 0.65f, 1f + radius - 0.65f, 1f);
            return weapon;
        }

        private void Reward(GameObject prefab, RewardType type, int tier)
        {
            rewards.rewards.Add(new RewardEntry { prefab = prefab, type = type, tier = tier });
        }

        /// <summary>
        /// A pickup is a prefab with a sprite and a circle trigger of the given radius: 0.7 for
        /// instructions and 0.5 for the heal.
        /// </summary>
        private GameObject Pickup(string name, string sprite, float radius)
        {
            GameObject pickup = Prefab(name);
            Art(pickup, sprite);
            CircleCollider2D trigger = pickup.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = radius;
            return pickup;
        }

        private GameObject FormPickup(OrigamiForm form)
        {
            // Names come from the form: Crane gives 'CraneInstruction' with the sprite 'crane
            // instruction'. The 'Press E' hint is a child label.
            GameObject pickup = Pickup(form.formName + "Instruction", form.formName.ToLowerInvariant() + " instruction", 0.7f);
            InstructionPickup instruction = pickup.AddComponent<InstructionPickup>();
            Scenes.Set(instruction, "form", form);
            Scenes.Set(instruction, "interactionHint", Text(pickup, "Hint", "Press E").gameObject);
            return pickup;
        }

        private GameObject WeaponPickup(WeaponData weapon)
        {
            GameObject pickup = Pickup(weapon.weaponName + "Instruction", weapon.weaponName.ToLowerInvariant() + " instruction", 0.7f);
            WeaponInstructionPickup instruction = pickup.AddComponent<WeaponInstructionPickup>();
            Scenes.Set(instruction, "weapon", weapon);
            Scenes.Set(instruction, "interactionHint", Text(pickup, "Hint", "Press E").gameObject);
            return pickup;
        }

        private GameObject HealPickup()
        {
            GameObject pickup = Pickup("HealPickup", "paper heart", 0.5f);
            pickup.AddComponent<HealPickup>();
            return pickup;
        }

        private PaperProjectile Projectile()
        {
            // The rigidbody and trigger sit on the root, while the art is on a child named Paper.
            GameObject shot = Prefab("PaperProjectile");
            shot.AddComponent<Rigidbody2D>();
            CircleCollider2D trigger = shot.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = 0.15f;
            Art(Make("Paper", shot), "paper ball");
            PaperProjectile paper = shot.AddComponent<PaperProjectile>();
            // solidLayer is the wall mask, 1 << 8 = 256.
            Scenes.Set(paper, "solidLayer", Mask(WallLayer));
            return paper;
        }

        private GameObject Portal()
        {
            GameObject gate = Prefab("Portal");
            Art(gate, "folded portal");
            CircleCollider2D trigger = gate.AddComponent<CircleCollider2D>();
            trigger.isTrigger = true;
            trigger.radius = 0.8f;
            StagePortal stagePortal = gate.AddComponent<StagePortal>();
            Scenes.Set(stagePortal, "interactionHint", Text(gate, "Hint", "Press E").gameObject);

            AudioSource hum = gate.AddComponent<AudioSource>();
            // A looping two-second hum, with SFXLoopVolume added on the same object.
            hum.clip = Clip("portal hum", 2f);
            hum.loop = true;
            gate.AddComponent<SFXLoopVolume>();
            return gate;
        }

        private GameObject Enemy(string name, float radius)
        {
            // Every enemy root is on EnemyLayer, which is the layer the player's sword mask tests.
            GameObject enemy = Prefab(name);
            enemy.layer = EnemyLayer;
            enemy.AddComponent<Rigidbody2D>();
            enemy.AddComponent<CircleCollider2D>().radius = radius;
            return enemy;
        }

        /// <summary>
        /// Each enemy flashes the sprite passed in, and all enemies share the one particle prefab.
        /// </summary>
        private void EnemyHealth(GameObject enemy, int health, SpriteRenderer flash)
        {
            Health hitPoints = enemy.AddComponent<Health>();
            Scenes.Set(hitPoints, "maxHealth", health);
            Scenes.Set(hitPoints, "flashSprites", new[] { flash });
            Scenes.Set(hitPoints, "damageParticlesPrefab", particles);
        }

        private GameObject Frog()
        {
            GameObject frog = Enemy("Frog", 0.4f);
            SpriteRenderer visual = Art(Make("Visual", frog), "paper frog");
            // The shadow is a sibling of Visual rather than its child.
            SpriteRenderer shadow = Art(Make("Shadow", frog), "shadow");
            EnemyHealth(frog, 2, visual);

            FrogJumpAttack jump = frog.AddComponent<FrogJumpAttack>();
            Scenes.Set(jump, "visualRoot", visual.transform);
            // GetComponent finds the CircleCollider2D that Enemy added.
            Scenes.Set(jump, "bodyCollider", frog.GetComponent<Collider2D>());
            Scenes.Set(jump, "playerLayer", Mask(PlayerLayer));
            Scenes.Set(jump, "shadow", shadow.transform);
            Scenes.Set(jump, "shadowRenderer", shadow);
            return frog;
        }

        private GameObject Shooter()
        {
            GameObject shooter = Enemy("Shooter", 0.4f);
            Transform facing = Make("Facing", shooter).transform;
            SpriteRenderer body = Art(Make("Body", facing.gameObject), "paper shooter");
            // The fire point and the charge visual share (0.5, 0) under Facing, so both turn with
            // the shooter.
            Transform firePoint = Make("FirePoint", facing.gameObject, 0.5f, 0f).transform;
            Transform charge = Art(Make("Charge", facing.gameObject, 0.5f, 0f), "charge").transform;
            EnemyHealth(shooter, 2, body);

            ChargedRangedAttack attack = shooter.AddComponent<ChargedRangedAttack>();
            Scenes.Set(attack, "facingRoot", facing);
            Scenes.Set(attack, "firePoint", firePoint);
            Scenes.Set(attack, "chargeVisual", charge);
            Scenes.Set(attack, "projectilePrefab", projectile);
            Scenes.Set(attack, "attackRange", 8f);
            return shooter;
        }

        private GameObject Scorpion()
        {
            GameObject scorpion = Enemy("Scorpion", 0.45f);
            Transform facing = Make("Facing", scorpion).transform;
            SpriteRenderer body = Art(Make("Body", facing.gameObject), "paper scorpion");
            // Same layout as the shooter with the fire point 0.3 higher. It has 3 health and gets
            // a wall mask for its solid checks.
            Transform firePoint = Make("FirePoint", facing.gameObject, 0.5f, 0.3f).transform;
            Transform charge = Art(Make("Charge", facing.gameObject, 0.5f, 0.3f), "charge").transform;
            EnemyHealth(scorpion, 3, body);

            ScorpionController controller = scorpion.AddComponent<ScorpionController>();
            Scenes.Set(controller, "facingRoot", facing);
            Scenes.Set(controller, "firePoint", firePoint);
            Scenes.Set(controller, "chargeVisual", charge);
            Scenes.Set(controller, "projectilePrefab", projectile);
            Scenes.Set(controller, "solidLayer", Mask(WallLayer));
            return scorpion;
        }

        /// <summary>
        /// A room of 14 by 8 inside walls, the camera's view at its normal size, on the generator's
        /// grid of 20 by 11, with a door on each side in the mask.
        /// </summary>
        private RoomTemplate Room(DoorMask mask)
        {
            // The replace turns a listed mask such as 'Top, Right' into a name like
            // 'Room_Top_Right'.
            GameObject room = Prefab("Room_" + mask.ToString().Replace(", ", "_"));
            RoomTemplate template = room.AddComponent<RoomTemplate>();
            Scenes.Set(template, "doors", mask);
            BoxCollider2D area = room.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            // The trigger covers the 14 by 8 inside, the same area the walls enclose.
            area.size = new Vector2(14f, 8f);
            Art(room, "paper floor");

            // Walls are 0.5 thick and centred 0.25 beyond the inside edge: y ±4.25 puts the inner
            // faces at ±4, and x ±7.25 puts them at ±7. Lengths of 15 and 9 reach over the
            // corners.
            Wall(room, 0f, 4.25f, 15f, 0.5f);
            Wall(room, 0f, -4.25f, 15f, 0.5f);
            Wall(room, -7.25f, 0f, 0.5f, 9f);
            Wall(room, 7.25f, 0f, 0.5f, 9f);

            List<DoorController> doors = new List<DoorController>();
            // Doors are added in the order top, right, bottom, left, only for sides in the mask.
            // Each sits 0.4 inside the wall's inner face: 3.6 against 4, and 6.6 against 7.
            if ((mask & DoorMask.Top) != 0) doors.Add(Door(room, DoorController.DoorDirection.Top, 0f, 3.6f));
            if ((mask & DoorMask.Right) != 0) doors.Add(Door(room, DoorController.DoorDirection.Right, 6.6f, 0f));
            if ((mask & DoorMask.Bottom) != 0) doors.Add(Door(room, DoorController.DoorDirection.Bottom, 0f, -3.6f));
            if ((mask & DoorMask.Left) != 0) doors.Add(Door(room, DoorController.DoorDirection.Left, -6.6f, 0f));

            GameObject spawner = Make("EnemySpawner", room);
            EnemySpawner enemySpawner = spawner.AddComponent<EnemySpawner>();
            Scenes.Set(enemySpawner, "enemyCatalog", enemies);
            // Four spawn points at (±4, ±2), relative to the spawner at the room centre.
            Scenes.Set(enemySpawner, "spawnPoints", new[]
            {
                Make("SpawnPoint1", spawner, -4f, 2f).transform,
                Make("SpawnPoint2", spawner, 4f, 2f).transform,
                Make("SpawnPoint3", spawner, -4f, -2f).transform,
                Make("SpawnPoint4", spawner, 4f, -2f).transform
            });

            GameObject rewardObject = Make("RewardSpawner", room);
            RewardSpawner rewardSpawner = rewardObject.AddComponent<RewardSpawner>();
            Transform rewardPoint = Make("RewardPoint", rewardObject, 0f, 1.5f).transform;
            // Both the room's RewardSpawner and the room controller get the reward point at (0,
            // 1.5).
            Scenes.Set(rewardSpawner, "catalog", rewards);

            RoomController controller = room.AddComponent<RoomController>();
            Scenes.Set(controller, "doors", doors.ToArray());
            Scenes.Set(controller, "enemySpawner", enemySpawner);
            Scenes.Set(controller, "rewardSpawner", rewardSpawner);
            Scenes.Set(controller, "rewardPoint", rewardPoint);
            Scenes.Set(controller, "cameraPoint", Make("CameraPoint", room).transform);
            Scenes.Set(controller, "camPoint", Make("SpawnPoint", room).transform);
            return template;
        }

        private static void Wall(GameObject room, float x, float y, float width, float height)
        {
            GameObject wall = Make("Wall", room, x, y);
            wall.layer = WallLayer;
            wall.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        }

        private static DoorController Door(GameObject room, DoorController.DoorDirection direction, float x, float y)
        {
            // Doors are on WallLayer so a closed door blocks like a wall. Each door's name comes
            // from its direction, as in TopDoor.
            GameObject doorObject = Make(direction + "Door", room, x, y);
            doorObject.layer = WallLayer;
            BoxCollider2D blocker = doorObject.AddComponent<BoxCollider2D>();
            blocker.size = new Vector2(2f, 1f);
            SpriteRenderer renderer = Art(doorObject, "closed door");

            DoorController door = doorObject.AddComponent<DoorController>();
            Scenes.Set(door, "direction", direction);
            // The closed sprite is the one just given to the renderer. Each open offset moves 0.3
            // toward its own side.
            Scenes.Set(door, "closedSprite", renderer.sprite);
            Scenes.Set(door, "openSprite", new Sprite("open door"));
            Scenes.Set(door, "spriteRenderer", renderer);
            Scenes.Set(door, "doorCollider", blocker);
            Scenes.Set(door, "topOpenOffset", new Vector2(0f, 0.3f));
            Scenes.Set(door, "bottomOpenOffset", new Vector2(0f, -0.3f));
            Scenes.Set(door, "leftOpenOffset", new Vector2(-0.3f, 0f));
            Scenes.Set(door, "rightOpenOffset", new Vector2(0.3f, 0f));
            return door;
        }

        /// <summary>
        /// An arena of 20 by 12 inside walls. The player arrives at the bottom and starts the fight
        /// by walking up into the trigger; the boss waits at the top.
        /// </summary>
        private BossRoomController BossRoom(string name, bool boar, GameObject finalInstruction)
        {
            GameObject room = Prefab(name);
            Art(room, "arena floor");
            // Walls 1 thick at y ±6.5 and x ±10.5 leave an inside of 20 by 12.
            Wall(room, 0f, 6.5f, 22f, 1f);
            Wall(room, 0f, -6.5f, 22f, 1f);
            Wall(room, -10.5f, 0f, 1f, 14f);
            Wall(room, 10.5f, 0f, 1f, 14f);

            // The box spans the full width from y -3 to -1, between the player spawn at y -5 and
            // the boss at y 3, so walking up means crossing it.
            GameObject triggerObject = Make("BossTrigger", room, 0f, -2f);
            BoxCollider2D trigger = triggerObject.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(20f, 2f);
            triggerObject.AddComponent<BossFightTrigger>();

            GameObject rewardObject = Make("RewardSpawner", room);
            RewardSpawner rewardSpawner = rewardObject.AddComponent<RewardSpawner>();
            Transform rewardPoint = Make("RewardPoint", rewardObject, 0f, 2f).transform;
            Scenes.Set(rewardSpawner, "catalog", rewards);

            GameObject boss = boar ? Boar(room) : Mantis(room);

            BossRoomController controller = room.AddComponent<BossRoomController>();
            // The entry camera point is at y -2, the boss camera point at the centre and the
            // portal point at y -1.
            Scenes.Set(controller, "playerSpawnPoint", Make("PlayerSpawn", room, 0f, -5f).transform);
            Scenes.Set(controller, "entryCamPoint", Make("EntryCamPoint", room, 0f, -2f).transform);
            Scenes.Set(controller, "bossCamPoint", Make("BossCamPoint", room).transform);
            Scenes.Set(controller, "bossObject", boss);
            Scenes.Set(controller, "bossTrigger", triggerObject.GetComponent<BossFightTrigger>());
            Scenes.Set(controller, "rewardSpawner", rewardSpawner);
            Scenes.Set(controller, "rewardPoint", rewardPoint);
            Scenes.Set(controller, "portalPoint", Make("PortalPoint", room, 0f, -1f).transform);
            Scenes.Set(controller, "finalHumanInstructionPrefab", finalInstruction);
            return controller;
        }

        private GameObject Boss(GameObject room, string name, string sprite, out Transform facing, out Transform visual)
        {
            // Every boss stands at (0, 3) on EnemyLayer with a 0.9 collider and 6 health, and
            // flashes its visual sprite.
            GameObject boss = Make(name, room, 0f, 3f);
            boss.layer = EnemyLayer;
            boss.AddComponent<Rigidbody2D>();
            boss.AddComponent<CircleCollider2D>().radius = 0.9f;
            facing = Make("Facing", boss).transform;
            visual = Make("Visual", facing.gameObject).transform;
            EnemyHealth(boss, 6, Art(visual.gameObject, sprite));
            return boss;
        }

        private GameObject Boar(GameObject room)
        {
            GameObject boss = Boss(room, "Boar", "paper boar", out Transform facing, out Transform visual);
            BoarBossController boar = boss.AddComponent<BoarBossController>();
            Scenes.Set(boar, "facingRoot", facing);
            Scenes.Set(boar, "visualRoot", visual);
            Scenes.Set(boar, "wallLayer", Mask(WallLayer));
            Scenes.Set(boar, "playerLayer", Mask(PlayerLayer));
            return boss;
        }

        private GameObject Mantis(GameObject room)
        {
            // The mantis discards its visual transform; its two blades sit at (±0.6, 0.3) under
            // Facing, so they turn with it.
            GameObject boss = Boss(room, "Mantis", "paper mantis", out Transform facing, out Transform _);
            Transform left = Make("LeftBlade", facing.gameObject, -0.6f, 0.3f).transform;
            Transform right = Make("RightBlade", facing.gameObject, 0.6f, 0.3f).transform;
            Art(left.gameObject, "blade");
            Art(right.gameObject, "blade");

            MantisBossController mantis = boss.AddComponent<MantisBossController>();
            Scenes.Set(mantis, "facingRoot", facing);
            Scenes.Set(mantis, "leftWeaponPivot", left);
            Scenes.Set(mantis, "rightWeaponPivot", right);
            Scenes.Set(mantis, "playerLayer", Mask(PlayerLayer));
            Scenes.Set(mantis, "wallLayer", Mask(WallLayer));
            return boss;
        }
    }
}
