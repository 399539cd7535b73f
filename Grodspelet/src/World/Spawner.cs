/*
 * Builds game objects by reflection from the "Creatures" settings lists, where each name also
 * names its own settings group and parses to an ObjectArt value. SetupSprite picks a concrete
 * class for that value, and AttributeSetup runs the class's parameterless constructor, then Setup
 * with the group, then Init. Each object is added, with its animations and loaded texture, to the
 * caller's dictionary keyed by ObjectArt. The constructor caches the enemy and player name lists,
 * which decide the class for names without their own case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

using EasyConfig;
using MessageMachine;
using Grodspelet.Baubles;
using Grodspelet.Behaviours;
using Grodspelet.Creatures;
using Grodspelet.Screens;
using System.Reflection;

namespace Grodspelet.World
{
    partial class Spawner
    {
        /// <summary>
        /// Matched with case-sensitive Contains, so the fallback in SetupSprite needs the exact
        /// spelling from settings, while the enum parse ignores case.
        /// </summary>
        List<string> nameEnemies;
        List<string> namePlayers;

        public Spawner(){
            nameEnemies = new List<string>(GameScreen.Values.SettingGroups["Creatures"].Settings["Enemies"].GetValueAsStringArray());
            namePlayers = new List<string>(GameScreen.Values.SettingGroups["Creatures"].Settings["Players"].GetValueAsStringArray());
        }

        public Player SetupPlayers(ref Dictionary<ObjectArt, DictEntry> dict) {
            // Needs a "Player" settings group and ObjectArt value; the cast throws if the built
            // object is not a Player.
            Player player = (Player)SetupSprite("Player", ref dict);
            player.SetAnimation(AnimationType.Idle, AnimationDir.Down);

            // Runs after the player is in dict, so baubles can use entries added so far.
            foreach (Baubles.IBauble bau in player.baubles) {
                bau.SetupSprites(dict);
            }

            return player;
        }

        public Dictionary<string, Enemy> SetupEnemyDict(ref Dictionary<ObjectArt, DictEntry> sDict) {
            //Init enemies
            Dictionary<string, Enemy> newDict = new Dictionary<string, Enemy>();
            foreach (string name in GameScreen.Values.SettingGroups["Creatures"].Settings["Enemies"].GetValueAsStringArray()) {
                // Keys are lowercased, so two enemy names differing only in case make Add throw.
                newDict.Add(name.ToLower(), (Enemy)SetupSprite(name, ref sDict));
            }

            return newDict;
        }

        public void SetupSpriteDict(ref Dictionary<ObjectArt, DictEntry> dict) {
            // Results are discarded; these objects reach the caller only through dict.
            foreach (string name in GameScreen.Values.SettingGroups["Creatures"].Settings["Objects"].GetValueAsStringArray()) {
                SetupSprite(name, ref dict);				
            }
        } 

        #region Attributes
        /// <summary>
        /// name is relative to the Grodspelet namespace, so "Creatures.Frog" becomes
        /// "Grodspelet.Creatures.Frog"; if the type, Setup, Init or parameterless constructor is
        /// not found, a null is used and the call fails.
        /// </summary>
        public static IAttribute AttributeSetup(string name, SettingsGroup sg) {
            Type type = Type.GetType("Grodspelet." + name);
            MethodInfo setup = type.GetMethod("Setup");
            MethodInfo init = type.GetMethod("Init");
            ConstructorInfo con = type.GetConstructor(Type.EmptyTypes);

            IAttribute newAttri = (IAttribute)con.Invoke(null); 
            try {
                // Setup gets the settings group before Init runs with no arguments; exceptions
                // thrown inside either arrive wrapped in TargetInvocationException.
                setup.Invoke(newAttri, new object[] { sg });
                init.Invoke(newAttri, null);
            } catch (TargetInvocationException e) {
                throw e;
            }
            
            return newAttri;
        }

        public static List<IBauble> BaubleSetup(string[] names, SettingsGroup sg) {
            // Result order follows names, and every bauble is set up from the same group.
            List<IBauble> ret = new List<IBauble>(names.Length);
            foreach (string name in names) {
                try {
                    ret.Add((IBauble)AttributeSetup("Baubles." + name, sg));
                } catch (Exception e) {
                    throw e;
                }
            }
            return ret;
        }

        public static List<IBehaviour> BehaviourSetup(string[] names, SettingsGroup sg) {
            List<IBehaviour> ret = new List<IBehaviour>(names.Length);
            foreach (string name in names) {
                try {
                    ret.Add((IBehaviour)AttributeSetup("Behaviours." + name, sg));
                } catch (Exception e) {
                    throw e;
                }
            }
            return ret;
        }

        private Sprite SetupSprite(string name, ref Dictionary<ObjectArt, DictEntry> sDict) {
            SettingsGroup sg = GameScreen.Values.SettingGroups[name];

            Sprite newObj;
            // Case is ignored, so "Frog" and "frog" both give ObjectArt.frog; an unknown name
            // throws ArgumentException.
            ObjectArt art = (ObjectArt)Enum.Parse(typeof(ObjectArt), name, true);
            switch (art) {				
                // Both bubble sizes build the same Bubble class and differ only through their
                // settings group.
                case ObjectArt.bubbleBig:
                    newObj = (Bubble)AttributeSetup("Creatures.Bubble", sg);
                    break;
                case ObjectArt.bubbleMedium:
                    newObj = (Bubble)AttributeSetup("Creatures.Bubble", sg);
                    break;
                case ObjectArt.bubblePoison:
                    newObj = (BubblePoison)AttributeSetup("Creatures.BubblePoison", sg);
                    break;
                case ObjectArt.bubblePoisonBig:
                    newObj = (BubblePoison)AttributeSetup("Creatures.BubblePoison", sg);
                    break;
                case ObjectArt.frog:
                    newObj = (Frog)AttributeSetup("Creatures.Frog", sg);
                    break;
                case ObjectArt.bossJelly:
					newObj = (Boss)AttributeSetup("Creatures.Boss", sg);
                    break;
                default:
                    // Names without their own case become Enemy, Player, or plain Sprite in that
                    // order of checks.
                    if (nameEnemies.Contains(name)) {
                        newObj = (Enemy)AttributeSetup("Creatures.Enemy", sg);
                    }
                    else if (namePlayers.Contains(name)) {
                        newObj = (Player)AttributeSetup("Creatures.Player", sg);
                    }
                    else {
                        newObj = (Sprite)AttributeSetup("Creatures.Sprite", sg);
                    }
                    break;
            }

            // Keeps the parsed value, so objects of a shared class stay distinguishable by art.
            newObj.Art = art;
            newObj.SetAllAnimations(SetupAnimations(sg));
            // The texture path comes from the "sGraphics" setting; Add throws if this art is
            // already in the dictionary, so each ObjectArt can be set up once per dictionary.
            sDict.Add(art, new DictEntry(newObj, Grodspelet.content.Load<Texture2D>(sg.Settings["sGraphics"].GetValueAsString())));
            return newObj;
        }
        #endregion
    }
}
