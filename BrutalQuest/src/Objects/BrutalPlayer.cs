/*
 * Ties one player, local on a game pad or joined over the network, to the character it controls,
 * and draws that player's display of health, ammo, weapon slots, carried items and fading
 * messages. CreateCharacter spawns the character into a Map and hangs the camera and sound
 * listener under it. Died or FoundExit later detach them, leave the listener in the map at the
 * last position and take the character out of the map's list. Update, for local players only,
 * refreshes the display on a timer, fades messages and turns game pad input into movement, aim,
 * weapon changes and attacks. NewLevel folds per-level statistics into running totals, and Save
 * and Load write and read skin, type, character data and those totals one value per line, in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using Microsoft.Xna.Framework.Graphics;
using BrutalQuest.Scenes;
using XNaN.Objects.Network;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using BrutalQuest.Objects.Weapons;
using BrutalQuest.Objects.Interactive;
using XNaN.GUIs;
using XNaN.Objects.Sound;
using System.IO;

namespace BrutalQuest.Objects
{
    /// <summary>
    /// Holds the player's spawn state, counters and statistics across levels, and owns the display
    /// elements built once in CreateGUI; Exited gates most of Update, while Dead is set on spawn
    /// and death and checked by NewLevel.
    /// </summary>
    public class BrutalPlayer : Player
    {
        #region Fields
        private Vector2 m_startPosition = Vector2.Zero;
        private Character m_character = null;
        /// <summary>
        /// Kept across spawns and detached from the character on death or exit; CreateCharacter
        /// replaces it only when given a non-null camera.
        /// </summary>
        private Camera m_camera = null;
        private SoundListener m_soundListener = null;
        /// <summary>
        /// Each CreateCharacter call lowers this by one, the first spawn included, so from the
        /// start value of 2 it reads 1 after one spawn; nothing in this class refuses a spawn at
        /// zero or below.
        /// </summary>
        private int m_lives = 2; // Extra
        /// <summary>
        /// Starts true because no character exists yet; CreateCharacter and NewLevel clear it and
        /// Died sets it again.
        /// </summary>
        public bool Dead = true;
        /// <summary>
        /// Set by FoundExit; while true, Update skips the display refresh and all input handling
        /// for this player.
        /// </summary>
        public bool Exited = false;
        private int m_kills = 0;
        private int m_wins = 0;
        public CharacterSkins Skin = CharacterSkins.Cowboy;
        public CharacterTypes Type = CharacterTypes.Spider;
        /// <summary>
        /// Counts for the current level only; NewLevel adds them into TotalStatistics and starts a
        /// fresh instance, and only the totals are written by Save.
        /// </summary>
        public BrutalPlayerStatistics Statistics = new BrutalPlayerStatistics( true );
        public BrutalPlayerStatistics TotalStatistics = new BrutalPlayerStatistics( true );
        #region Dispose
        /// <summary>
        /// Disposes the character and drops the listener reference, so a later CreateCharacter
        /// builds a fresh Character and a fresh listener instead of reusing or disposing these.
        /// </summary>
        public void Dispose()
        {
            if ( m_character != null )
            {
                m_character.Dispose();
                m_character = null;
            }
            if ( m_soundListener != null )
            {
                m_soundListener = null;
            }
        }
        #endregion
        /// <summary>
        /// Set from the constructor argument in CreateGUI; true selects the larger full-screen
        /// layout instead of split screen.
        /// </summary>
        public bool SinglePlayer = false;
        #endregion
        #region Properties
        public Camera Camera { get { return m_camera; } }
        public Character Character { get { return m_character; } }
        public Vector2 StartPosition { get { return m_startPosition; } set { m_startPosition = value; } }
        public int Lives { get { return m_lives; } set { m_lives = value; } }
        public int Kills { get { return m_kills; } set { m_kills = value; } }
        public int Wins { get { return m_wins; } set { m_wins = value; } }
        #endregion
        #region Constructors
        /// <summary>
        /// Both constructors differ only in the base Player they build; each then builds the
        /// display, where rightScreen matters only when singlePlayer is false.
        /// </summary>
        public BrutalPlayer( NetworkGamer gamer, bool singlePlayer, bool rightScreen ) : base( gamer )
        {
            CreateGUI( singlePlayer, rightScreen );
        }
        public BrutalPlayer( string name, int gamePad, bool singlePlayer, bool rightScreen ) : base( name, gamePad )
        {
            CreateGUI( singlePlayer, rightScreen );
        }
        #endregion
        private UIElement m_gui = null;
        private TextUIElement m_healthText = null;
        private TextUIElement m_ammoText = null;
        private GraphicalUIElement m_unlimitedAmmo = null;
        /// <summary>
        /// One icon per weapon type, indexed by the enum's integer value; the same element is
        /// reused for that type and moved into the selector on each refresh.
        /// </summary>
        private GraphicalUIElement[] m_weapons = null;
        private GraphicalUIElement m_weaponBackground = null;
        /// <summary>
        /// Six inventory slots; Update shows one per carried item and hides the rest, so items past
        /// the sixth are not drawn.
        /// </summary>
        private GraphicalUIElement[] m_items = null;
        /// <summary>
        /// Message lines and their remaining life in seconds; m_currentText is the next free slot,
        /// and slots below it are live or fading.
        /// </summary>
        private TextUIElement[] m_texts = null;
        private float[] m_textAlphas = null;
        private int m_numberOfTexts = 20;
        private int m_currentText = 0;
        /// <summary>
        /// Seconds since the last display refresh, compared against 0.3 in Update.
        /// </summary>
        private float m_guiUpdateTimer;
        #region CreateGUI
        /// <summary>
        /// Builds the whole display tree once under m_gui, hidden, with the health and ammo
        /// readouts near the bottom, a four-slot weapon selector, the item row and the message
        /// column. Positions and sizes depend on the layout: full screen, or split screen on the
        /// left or right half as chosen by rightScreen.
        /// </summary>
        private void CreateGUI( bool singlePlayer, bool rightScreen )
        {
            SinglePlayer = singlePlayer;
            m_gui = new UIElement( Vector2.Zero );                                                      // General GUI                                                  | +
            m_gui.OriginType = SpriteOriginType.TopLeft;
            m_gui.Visible = false;

            // Health sits just left of the center with a right origin and ammo just right with a
            // left origin, so the two readouts meet in the middle; split screen pulls them 0.02
            // closer, 0.47 and 0.53 instead of 0.45 and 0.55.
            GraphicalUIElement healthBackground = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/HealthUnderlay" ) );  // Health number background                   | +
            if ( singlePlayer )
            {
                healthBackground.Position = new Vector2( 0.45f, 0.85f );
            }
            else
            {
                healthBackground.Position = new Vector2( 0.47f, 0.85f );
            }
            healthBackground.Size = new Vector2( 0.15f, 0f );
            healthBackground.OriginType = SpriteOriginType.Right;
            healthBackground.Color = new Color( 255, 255, 255, 128 );
            m_gui.Childs.Add( "HealthBackground", healthBackground );

            // Added under the health background, not under m_gui; its text scale is 3 in full
            // screen and 2 in split screen.
            m_healthText = new TextUIElement( Manager.Graphic.Font, "100" );       // Health number                                | |
            m_healthText.Position = new Vector2( -0.15f, 0f );
            if ( singlePlayer )
            {
                m_healthText.Size = new Vector2( 3f, 3f );
            }
            else
            {
                m_healthText.Size = new Vector2( 2f, 2f );
            }
            m_healthText.OriginType = SpriteOriginType.Right;
            healthBackground.Childs.Add( "Health", m_healthText );

            GraphicalUIElement ammoBackground = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/AmmoUnderlay" ) );  // Ammo number background                  | +
            if ( singlePlayer )
            {
                ammoBackground.Position = new Vector2( 0.55f, 0.85f );
            }
            else
            {
                ammoBackground.Position = new Vector2( 0.53f, 0.85f );
            }
            ammoBackground.Size = new Vector2( 0.15f, 0f );
            ammoBackground.OriginType = SpriteOriginType.Left;
            ammoBackground.Color = new Color( 255, 255, 255, 128 );
            m_gui.Childs.Add( "AmmoBackground", ammoBackground );
            
            // Starts hidden; Update shows either this number or the infinity sign, never both at
            // once.
            m_ammoText = new TextUIElement( Manager.Graphic.Font, "0" );               // Ammo number                          | |
            m_ammoText.Position = new Vector2( 0.15f, 0f );
            if ( singlePlayer )
            {
                m_ammoText.Size = new Vector2( 3f, 3f );
            }
            else
            {
                m_ammoText.Size = new Vector2( 2f, 2f );
            }
            m_ammoText.OriginType = SpriteOriginType.Left;
            m_ammoText.Visible = false;
            ammoBackground.Childs.Add( "Ammo", m_ammoText );

            // Both branches below set the same width of 0.08.
            m_unlimitedAmmo = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/InfinitySign" ) );   // Infinity sign                          | |
            m_unlimitedAmmo.Position = new Vector2( 0.15f, 0f );
            if ( singlePlayer )
            {
                m_unlimitedAmmo.Size = new Vector2( 0.08f, 0f );
            }
            else
            {
                m_unlimitedAmmo.Size = new Vector2( 0.08f, 0f );
            }
            m_unlimitedAmmo.OriginType = SpriteOriginType.Left;
            m_unlimitedAmmo.Visible = false;
            m_unlimitedAmmo.Color = new Color( 255, 255, 255, 255 );
            ammoBackground.Childs.Add( "UnlimitedAmmo", m_unlimitedAmmo );

            // In split screen, rightScreen mirrors the selector from x 0.8 to 0.2, and both halves
            // raise it from y 0.25 to 0.2.
            m_weaponBackground = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponSelect" ) );  // Weapon select background                | +
            if ( singlePlayer )
            {
                m_weaponBackground.Position = new Vector2( 0.8f, 0.25f );
            }
            else
            {
                if ( rightScreen )
                {
                    m_weaponBackground.Position = new Vector2( 0.2f, 0.2f );
                }
                else
                {
                    m_weaponBackground.Position = new Vector2( 0.8f, 0.2f );
                }
            }
            // Split-screen elements are scaled by 1.5, e.g. selector width 0.12 × 1.5 = 0.18 and
            // each weapon icon 0.085 × 1.5 = 0.1275, against 0.12 and 0.085 in full screen.
            float multiplier = 1f;
            if ( !singlePlayer )
            {
                multiplier = 1.5f;
            }
            m_weaponBackground.Size = new Vector2( 0.12f * multiplier, 0f );
            m_weaponBackground.OriginType = SpriteOriginType.Middle;
            m_weaponBackground.Color = new Color( 255, 255, 255, 128 );
            m_gui.Childs.Add( "WeaponBackground", m_weaponBackground );

            // Slots are filled by casting WeaponType to int, so each of these seven types must
            // cast into 0..6 or the assignment throws IndexOutOfRangeException; origins and colors
            // are set later in Update.
            m_weapons = new GraphicalUIElement[7];                                // Weapon icons                         | |
            m_weapons[ ( int )WeaponType.Uzi ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconUzis" ) );
            m_weapons[ ( int )WeaponType.Uzi ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.Shotgun ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconShotgun" ) );
            m_weapons[ ( int )WeaponType.Shotgun ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.GatlingGun ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconGatlingGun" ) );
            m_weapons[ ( int )WeaponType.GatlingGun ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.TeslaRifle ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconTeslaRifle" ) );
            m_weapons[ ( int )WeaponType.TeslaRifle ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.PlasmaGun ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconPlasmaGun" ) );
            m_weapons[ ( int )WeaponType.PlasmaGun ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.Railgun ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconRailgun" ) );
            m_weapons[ ( int )WeaponType.Railgun ].Size = new Vector2( 0.085f * multiplier, 0f );
            m_weapons[ ( int )WeaponType.RocketLauncher ] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/WeaponIconRocketLauncher" ) );
            m_weapons[ ( int )WeaponType.RocketLauncher ].Size = new Vector2( 0.085f * multiplier, 0f );

            m_items = new GraphicalUIElement[6];                                  // Collected items                      | |
            for ( int i = 0; i < 6; i++ )
            {
                // The sprite is replaced by the carried item's sprite in Update before a slot is
                // ever shown.
                m_items[i] = new GraphicalUIElement( Manager.Content.Game.Load<Texture2D>( "Graphic/GUI/Crosshair" ) );
                m_items[i].OriginType = SpriteOriginType.TopLeft;
                m_items[i].Visible = false;
                // Full screen lays the row left to right from x 0.1 in steps of 0.05, so slot 5
                // sits at 0.35; split screen uses steps and widths of 0.1, going right from 0.2 on
                // the left screen (slot 5 at 0.7) or left from 0.8 with a top-right origin on the
                // right screen (slot 5 at 0.3).
                if ( singlePlayer )
                {
                    m_items[i].Position = new Vector2( 0.1f + 0.05f * multiplier * i, 0.1f );
                    m_items[i].Size = new Vector2( 0.05f * multiplier, 0f );
                }
                else
                {
                    if ( rightScreen )
                    {
                        m_items[i].Position = new Vector2( 0.8f - 0.1f * i, 0.1f );
                        m_items[i].Size = new Vector2( 0.1f, 0f );
                        m_items[i].OriginType = SpriteOriginType.TopRight;
                    }
                    else
                    {
                        m_items[i].Position = new Vector2( 0.2f + 0.1f * i, 0.1f );
                        m_items[i].Size = new Vector2( 0.1f, 0f );
                    }
                }
                m_gui.Childs.Add( "Item " + i, m_items[i] );
            }

            m_texts = new TextUIElement[m_numberOfTexts];           // Text history                             | +
            m_textAlphas = new float[m_numberOfTexts];
            for ( int i = 0; i < m_numberOfTexts; i++ )
            {
                m_textAlphas[i] = 0f;
                m_texts[i] = new TextUIElement( Manager.Graphic.Font, "" );
                m_texts[i].Position = new Vector2( 0.5f, 0.21f + 0.05f * i );
                m_texts[i].Size = new Vector2( 1f, 1f );
                m_texts[i].OriginType = SpriteOriginType.Middle;
                m_texts[i].Visible = false;
                m_gui.Childs.Add( "Text " + i, m_texts[i] );
            }
            // Starting above the 0.3 threshold makes the first Update with a character refresh the
            // display at once instead of after 0.3 seconds.
            m_guiUpdateTimer = 0.5f;
        }
        #endregion
        /// <summary>
        /// Prepares for the next level: clears Dead and Exited, adds this level's statistics into
        /// the totals and starts a fresh Statistics. The listener reference is dropped in every
        /// case, so the next CreateCharacter makes a new listener without disposing the one
        /// FoundExit or Died left in the previous map.
        /// </summary>
        public void NewLevel()
        {
            if ( Dead )
            {
                if ( m_soundListener != null )
                {
                    m_soundListener = null;
                }
            }
            Exited = false;
            Dead = false;
            TotalStatistics.Kills += Statistics.Kills;
            TotalStatistics.ShotsFired += Statistics.ShotsFired;
            TotalStatistics.ShotsHit += Statistics.ShotsHit;
            TotalStatistics.HealthLost += Statistics.HealthLost;
            TotalStatistics.HealthGained += Statistics.HealthGained;
            TotalStatistics.DamageDelivered += Statistics.DamageDelivered;
            Statistics = new BrutalPlayerStatistics( true );
            m_soundListener = null;
        }
        /// <summary>
        /// Replaces both per-level and total statistics with fresh instances, discarding the totals
        /// that Save would otherwise write.
        /// </summary>
        public void ResetStatistics()
        {
            Statistics = new BrutalPlayerStatistics( true );
            TotalStatistics = new BrutalPlayerStatistics( true );
        }
        /// <summary>
        /// Takes the character out of play at the exit: removes it from the map's character list,
        /// detaches camera and listener, leaves the listener in the map root at the character's
        /// global position and stops the character in place. The character stays referenced and
        /// undisposed, so CreateCharacter reuses it. Requires an earlier CreateCharacter, since
        /// character and listener are used without null checks.
        /// </summary>
        public void FoundExit( Map map )
        {
            map.Characters.Remove( m_character );
            m_character.RemoveChild( m_camera );
            m_character.RemoveChild( m_soundListener );
            map.Root.AddChild( m_soundListener );
            m_soundListener.Position = m_character.GlobalPosition;
            m_soundListener = null;
            // A zero speed goal and a seek point at its own position halt any movement the last
            // input set.
            m_character.SpeedGoal = 0f;
            m_character.SeekPoint = m_character.GlobalPosition;

            // From here on Update neither reads input nor refreshes the display for this player.
            Exited = true;

            #region FoundExit
            // The active scene must contain a node named "Exit" of type Exit; the cast throws
            // InvalidCastException for any other type.
            Exit exit = ( Exit )Manager.Scene.ActiveScene.Root.TraverseNode( "Exit" );
            exit.PlayerExits();
            #endregion
        }
        /// <summary>
        /// When this player still has a character, calls Died on the first character of the active
        /// Map until the list is empty, then runs the base Clear. The loop relies on each
        /// character's Died removing it from Characters, or it would never end; the active scene
        /// must be a Map or the cast throws.
        /// </summary>
        public override void Clear()
        {
            if ( m_character != null )
            {
                while ( ( ( Map )Manager.Scene.ActiveScene ).Characters.Count > 0 )
                {
                    Character character = ( ( Map )Manager.Scene.ActiveScene ).Characters[0];
                    character.Died( character );
                }
            }
            base.Clear();
        }
        /// <summary>
        /// Like FoundExit, but also drops a "RevivingUnit" item where the character fell, then
        /// disposes the character. Unlike FoundExit it keeps the listener reference, so the next
        /// CreateCharacter disposes that listener before making a new one.
        /// </summary>
        public void Died( Map map )
        {
            map.Characters.Remove( m_character );
            map.Root.AddChild( new Item( "RevivingUnit", m_character.GlobalPosition, Manager.Sprite.GetSpriteCopy( "Revive" ), new Vector2( 0.5f, 0.5f ), true ) );
            m_character.RemoveChild( m_camera );
            m_character.RemoveChild( m_soundListener );
            map.Root.AddChild( m_soundListener );
            m_soundListener.Position = m_character.GlobalPosition;
            m_character.SpeedGoal = 0f;
            m_character.SeekPoint = m_character.GlobalPosition;

            // Every read of the character's position above must stay before this call; m_character
            // is null afterwards, so the next CreateCharacter builds a new one.
            m_character.Dispose();
            m_character = null;

            Dead = true;
        }
        #region CreateCharacter
        /// <summary>
        /// Spawns the character at startPosition in the given map. It reuses an existing character,
        /// one made by Load or kept after FoundExit, or else builds one from Type and Skin. It
        /// attaches the camera and a new sound listener as children and adds the character to both
        /// the map root and the map's character list. A null camera keeps the one from an earlier
        /// call.
        /// </summary>
        public Character CreateCharacter( Vector2 startPosition, Camera camera, Map map )
        {
            m_lives--;
            m_startPosition = startPosition;
            if ( m_character == null )
            {
                m_character = new Character( Type, Skin, this );
            }
            if ( camera != null )
            {
                m_camera = camera;
            }
            // Any listener still referenced, such as the one Died left in the old map, is disposed
            // first; either way the player ends up with a new listener.
            if ( m_soundListener != null )
            {
                m_soundListener.Dispose();
                m_soundListener = new SoundListener();
            }
            else
            {
                m_soundListener = new SoundListener();
            }
            m_character.AddChild( m_camera );
            m_character.AddChild( m_soundListener );
            m_character.Position = m_startPosition;
            map.Root.AddChild( m_character );
            map.Characters.Add( m_character );

            Dead = false;
            return m_character;
        }
        #endregion
        #region Update
        /// <summary>
        /// Only for local players with a live, not yet exited character: refreshes the display
        /// every 0.3 seconds, fades messages every frame, and, when the pad is connected, maps it
        /// to movement, aim, weapon choice and attack. base.Update runs for every player.
        /// </summary>
        public override void Update( float deltaTime )
        {
            if ( IsLocal )
            {
                if ( m_character != null && !Exited )
                {
                    m_guiUpdateTimer += deltaTime;
                    // The readouts change at most a little over three times a second; the timer is
                    // reset to 0, so time beyond 0.3 is dropped.
                    if ( m_guiUpdateTimer > 0.3f )
                    {
                        m_guiUpdateTimer = 0f;
                        m_healthText.Text = m_character.HealthText;
                        // Ammo above 10000 counts as unlimited and shows the infinity sign;
                        // otherwise the number is shown, red when it is 0.
                        if ( m_character.CurrentWeapon.CurrentAmmo > 10000 )
                        {
                            m_unlimitedAmmo.Visible = true;
                            m_ammoText.Visible = false;
                        }
                        else
                        {
                            m_ammoText.Text = m_character.CurrentWeapon.CurrentAmmo.ToString();
                            m_unlimitedAmmo.Visible = false;
                            m_ammoText.Visible = true;
                            if ( m_character.CurrentWeapon.CurrentAmmo == 0 )
                            {
                                m_ammoText.Color = Color.Red;
                            }
                            else
                            {
                                m_ammoText.Color = Color.White;
                            }
                        }
                        // The selector is emptied and refilled from slots 0 to 3, each slot with
                        // its own origin, TopMiddle, Left, BottomMiddle and Right; the selected
                        // weapon draws opaque and the others at alpha 128 of 255. An empty slot
                        // adds nothing.
                        m_weaponBackground.Childs.Clear();
                        Weapon weapon = null;
                        weapon = m_character.GetWeaponAtPosition( 0 );
                        if ( weapon != null )
                        {
                            // Looks up the shared icon by weapon type, so that element's origin
                            // and color are overwritten whenever it is shown.
                            GraphicalUIElement weaponElement = m_weapons[( int )weapon.Type];
                            weaponElement.OriginType = SpriteOriginType.TopMiddle;
                            if ( weapon.IsSelectedWeapon )
                            {
                                weaponElement.Color = Color.White;
                            }
                            else
                            {
                                weaponElement.Color = new Color( 255, 255, 255, 128 );
                            }
                            m_weaponBackground.Childs.Add( "Weapon 1", weaponElement );
                        }
                        weapon = m_character.GetWeaponAtPosition( 1 );
                        if ( weapon != null )
                        {
                            GraphicalUIElement weaponElement = m_weapons[( int )weapon.Type];
                            weaponElement.OriginType = SpriteOriginType.Left;
                            if ( weapon.IsSelectedWeapon )
                            {
                                weaponElement.Color = Color.White;
                            }
                            else
                            {
                                weaponElement.Color = new Color( 255, 255, 255, 128 );
                            }
                            m_weaponBackground.Childs.Add( "Weapon 2", weaponElement );
                        }
                        weapon = m_character.GetWeaponAtPosition( 2 );
                        if ( weapon != null )
                        {
                            GraphicalUIElement weaponElement = m_weapons[( int )weapon.Type];
                            weaponElement.OriginType = SpriteOriginType.BottomMiddle;
                            if ( weapon.IsSelectedWeapon )
                            {
                                weaponElement.Color = Color.White;
                            }
                            else
                            {
                                weaponElement.Color = new Color( 255, 255, 255, 128 );
                            }
                            m_weaponBackground.Childs.Add( "Weapon 3", weaponElement );
                        }
                        weapon = m_character.GetWeaponAtPosition( 3 );
                        if ( weapon != null )
                        {
                            GraphicalUIElement weaponElement = m_weapons[( int )weapon.Type];
                            weaponElement.OriginType = SpriteOriginType.Right;
                            if ( weapon.IsSelectedWeapon )
                            {
                                weaponElement.Color = Color.White;
                            }
                            else
                            {
                                weaponElement.Color = new Color( 255, 255, 255, 128 );
                            }
                            m_weaponBackground.Childs.Add( "Weapon 4", weaponElement );
                        }

                        // Shows one slot per inventory entry, up to six, copying the item's sprite
                        // onto it, and hides the rest.
                        for ( int i = 0; i < 6; i++ )
                        {
                            if ( i < m_character.Inventory.Count )
                            {
                                m_items[i].Visible = true;
                                m_items[i].Sprite = m_character.Inventory[i].Sprite;
                            }
                            else
                            {
                                m_items[i].Visible = false;
                            }
                        }
                    }

                    // Each live message loses deltaTime of life per frame. Life starts at 2 and
                    // Color's float constructor clamps alpha to 1, so a message stays opaque for
                    // one second and fades over the next, e.g. 1.4 seconds after being added its
                    // alpha is 0.6. Slots restart from 0 only once the newest, at m_currentText -
                    // 1, has expired; older ones started earlier and expire first.
                    if ( m_currentText > 0 )
                    {
                        for ( int i = 0; i < m_currentText; i++ )
                        {
                            m_textAlphas[i] -= deltaTime;
                            if ( m_textAlphas[i] > 0f )
                            {
                                m_texts[i].Color = new Color( 1f, 1f, 1f, m_textAlphas[i] );
                            }
                            else
                            {
                                m_texts[i].Visible = false;
                                if ( i == m_currentText - 1 )
                                {
                                    m_currentText = 0;
                                }
                            }
                        }
                    }

                    // Input is read only from a connected pad; otherwise the character keeps its
                    // last seek point, speed goal and sight.
                    if ( XNaN.Manager.Input.NewGamePadStates[GamePad].IsConnected )
                    {
                        // Left stick steers: XNA reports stick-up as positive Y, so Y is negated;
                        // the seek point is the character's position plus that vector and the
                        // speed goal is the stick's deflection, e.g. a half push right gives a
                        // seek point 0.5 to the right and SpeedGoal 0.5. Below a length of 0.01
                        // the character is stopped in place.
                        Vector2 vector = XNaN.Manager.Input.NewGamePadStates[GamePad].ThumbSticks.Left;
                        if ( vector.Length() > 0.01f )
                        {
                            vector.Y = vector.Y * -1f;
                            m_character.SeekPoint = vector + m_character.GlobalPosition;
                            m_character.SpeedGoal = vector.Length();
                        }
                        else
                        {
                            m_character.SeekPoint = m_character.GlobalPosition;
                            m_character.SpeedGoal = 0f;
                        }
                        vector = XNaN.Manager.Input.NewGamePadStates[GamePad].ThumbSticks.Right;
                        // Right stick aims only past a squared length of 0.4, about 0.63 of full
                        // deflection; below that Sight is zero.
                        if ( vector.LengthSquared() > 0.4f )
                        {
                            vector.Y = vector.Y * -1f;
                            m_character.Sight = vector;
                        }
                        else
                        {
                            m_character.Sight = Vector2.Zero;
                        }

                        // Face buttons pick slots 0 to 3 every frame they are held, checked in the
                        // order A, B, Y, X, so only the first held one counts; the right shoulder
                        // picks 4 through IsGamePadButtonPressed instead of the held state.
                        if ( XNaN.Manager.Input.NewGamePadStates[GamePad].IsButtonDown( Buttons.A ) )
                        {
                            m_character.ChangeWeapon( 0 );
                        }
                        else if ( XNaN.Manager.Input.NewGamePadStates[GamePad].IsButtonDown( Buttons.B ) )
                        {
                            m_character.ChangeWeapon( 1 );
                        }
                        else if ( XNaN.Manager.Input.NewGamePadStates[GamePad].IsButtonDown( Buttons.Y ) )
                        {
                            m_character.ChangeWeapon( 2 );
                        }
                        else if ( XNaN.Manager.Input.NewGamePadStates[GamePad].IsButtonDown( Buttons.X ) )
                        {
                            m_character.ChangeWeapon( 3 );
                        }
                        else if ( XNaN.Manager.Input.IsGamePadButtonPressed( GamePad, Buttons.RightShoulder ) )
                        {
                            m_character.ChangeWeapon( 4 );
                        }


                        // Attack is called every frame the right trigger is past 0.2, so holding
                        // it keeps attacking.
                        if ( XNaN.Manager.Input.NewGamePadStates[GamePad].Triggers.Right > 0.2f )
                        {
                            m_character.Attack();
                        }
                    }
                }
            }
            base.Update( deltaTime );
        }
        #endregion
        /// <summary>
        /// Puts a message in the next free slot with 2 seconds of life at full alpha. With all 20
        /// slots in use the pointer steps back one, so the newest message overwrites slot 19
        /// instead of running past the array.
        /// </summary>
        public void AddGUIText( string text )
        {
            if ( m_currentText == m_numberOfTexts )
                m_currentText--;
            m_texts[m_currentText].Text = text;
            m_textAlphas[m_currentText] = 2f;
            m_texts[m_currentText].Color = new Color( 1f, 1f, 1f, 2f );
            m_texts[m_currentText].Visible = true;
            m_currentText++;
        }
        /// <summary>
        /// Replacing the root does not rebuild the cached elements; Update keeps writing to the
        /// health, ammo, weapon, item and text elements made by CreateGUI.
        /// </summary>
        public UIElement GUI { get { return m_gui; } set { m_gui = value; } }
        /// <summary>
        /// Writes one value per line: skin and type as integers, then whatever the character
        /// writes, then the six total counters. Load reads them back in exactly this order, so both
        /// must change together. Needs a character, since m_character is used without a null check;
        /// per-level Statistics are not written.
        /// </summary>
        public void Save( StreamWriter writer )
        {
            writer.WriteLine( ( ( int )Skin ).ToString() );
            writer.WriteLine( ( ( int )Type ).ToString() );
            m_character.SaveData( writer );
            writer.WriteLine( TotalStatistics.Kills.ToString() );
            writer.WriteLine( TotalStatistics.ShotsFired.ToString() );
            writer.WriteLine( TotalStatistics.ShotsHit.ToString() );
            writer.WriteLine( TotalStatistics.HealthLost.ToString() );
            writer.WriteLine( TotalStatistics.HealthGained.ToString() );
            writer.WriteLine( TotalStatistics.DamageDelivered.ToString() );
        }
        /// <summary>
        /// Reads the format Save writes and builds a new Character from the read type and skin,
        /// which CreateCharacter later reuses instead of creating another. int.Parse throws on a
        /// malformed or missing line, and the enum casts accept any integer.
        /// </summary>
        public void Load( StreamReader reader )
        {
            Skin = ( CharacterSkins )int.Parse( reader.ReadLine() );
            Type = ( CharacterTypes )int.Parse( reader.ReadLine() );
            m_character = new Character( Type, Skin, this );
            m_character.LoadData( reader );
            TotalStatistics.Kills = int.Parse( reader.ReadLine() );
            TotalStatistics.ShotsFired = int.Parse( reader.ReadLine() );
            TotalStatistics.ShotsHit = int.Parse( reader.ReadLine() );
            TotalStatistics.HealthLost = int.Parse( reader.ReadLine() );
            TotalStatistics.HealthGained = int.Parse( reader.ReadLine() );
            TotalStatistics.DamageDelivered = int.Parse( reader.ReadLine() );
        }
    }
    /// <summary>
    /// Sprite object built from a copy of the named sprite, starting on its "BASE" animation at
    /// size 0.7 and depth 0.5.
    /// </summary>
    class PlayerTop : SpriteObject
    {
        public PlayerTop( string spriteName )
        {
            Sprite = Manager.Sprite.GetSpriteCopy( spriteName );
            Sprite.ChangeAnimation( "BASE", false );
            Size = new Vector2( 0.7f );
            Depth = 0.5f;
        }
    }
}
