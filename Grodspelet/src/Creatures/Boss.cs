/*
 * A boss enemy built from a list of baubles: four frog heads, a layer, whirls, streams, legs and
 * two tentacles. It does nothing until a bossStart message arrives. Then it moves up with the
 * camera to a floor line and spawns waves of jellies and revived moose. An enemy that touches a
 * visible head is grappled, and once stealTime has run out the head is lost. Each lost head lowers
 * headCount, which picks the next target in scaleValues, so the boss grows, and at zero heads it
 * dies. Init must run before bossStart because it creates bossWave and resurrectees, and a
 * restartWave message carrying true rebuilds the wave and the baubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grodspelet.Baubles;
using Grodspelet.World;
using Microsoft.Xna.Framework;
using MessageMachine;
using EasyConfig;

namespace Grodspelet.Creatures
{
	internal class Boss : Enemy, ISubscriber
	{
		const int MOOSE_RES = 6000;
		/// <summary>
		/// Milliseconds between queuing a moose in SpawnMoose and reviving it in Update.
		/// </summary>
		const int RESURRECT_TIME = 500;
		const int JELLY_SPAWN = 7000;

		/// <summary>
		/// Set only by the bossStart message; until then Update returns without doing anything.
		/// </summary>
		private bool active;

		/// <summary>
		/// stealTime is the grapple length in ms (1000, set in Init); stealTimer counts it down,
		/// and headStealComplete is raised when it reaches zero.
		/// </summary>
		int stealTime, stealTimer;
		bool headStealComplete;
		/// <summary>
		/// Moose queued for revival; all of them are revived together when resurrectTimer runs out.
		/// </summary>
		List<Enemy> resurrectees;
		int resurrectTimer;

		/// <summary>
		/// Distance from the bottom of the screen to the ground line the wave moose lie on; it
		/// grows during the ascent.
		/// </summary>
		public int floorLevel = 150;
		public int bossWorldPos;

		/// <summary>
		/// False while the boss rises with the camera, true once it has reached the floor line.
		/// </summary>
		public bool isSpawningStuff;

		/// <summary>
		/// wobble moves like a triangle wave between -maxWob and +maxWob at wobSpeed per ms.
		/// </summary>
		float wobble;
		const float maxWob = 0.0008f;
		bool wobblingUp;
		const float wobSpeed = 0.000002f;

		/// <summary>
		/// Size at Scale 1, captured in Init; every later Size is maxSize * Scale.
		/// </summary>
		public float maxSize;

		/// <summary>
		/// While true, Scale grows by scaleSpeed per ms until it reaches scaleValues[headCount].
		/// For example, it goes from 0.4 to 0.5 in 100 ms.
		/// </summary>
		public bool isScaling;
		List<float> scaleValues;
		float scaleSpeed;

		/// <summary>
		/// Countdown started when the first head is lost; when it ends, a moose is queued.
		/// </summary>
		int REVEAL_TIME = 1800;
		int revealTimer;

		public List<Enemy> bossWave;
		/// <summary>
		/// At headCount 3 and 1, this chooses between a jelly and two moose, and it flips after
		/// every spawn.
		/// </summary>
		bool alternateSpawn;

		/// <summary>
		/// Heads still left, 4 down to 0; it is also the index into scaleValues.
		/// </summary>
		public int headCount;

		BLookingHead tentacleLeft;
		BLookingHead tentacleRight;

		BLookingHead stream1;
		BLookingHead stream2;
		BLookingHead stream3;
		BLookingHead stream4;

		BBossFrog head1;
		BBossFrog head2;
		BBossFrog head3;
		BBossFrog head4;

		/// <summary>
		/// Share of each size increase by which the boss is moved upward while scaling.
		/// </summary>
		float damageDislocation = 0.85f;

		/// <summary>
		/// Position saved when the boss reaches the floor line, and restored on restart.
		/// </summary>
		Vector2 originalPosition;

		public Boss()
		{

		}

		public override void Setup(SettingsGroup sg)
		{
			base.Setup(sg);
		}

		#region Methods
		/// <summary>
		/// Heads must be built before streams, because SetupStreams reads the head dislocations.
		/// The clear lets a restart rebuild the full set from scratch.
		/// </summary>
		public void SetupBaubles()
		{
			baubles.Clear();
			SetupHeads();
			SetupLayer();
			SetupWhirls();
			SetupStreams();
			SetupTentacles();
		}

		private void SetupHeads()
		{
			headCount = 4;

			int offset = 50;

			// The offsets add up, so the heads sit at (-300,-100), (-120,-240), (205,-205) and
			// (305,-80) before scaling.
			Rectangle dislocation = new Rectangle(-300, -100, offset, offset);

			head1 = new BBossFrog(ObjectManager.spriteDict[ObjectArt.bMooseHead],
				Vector2.Zero);

			head1.maxDislocation = new Vector2(dislocation.X, dislocation.Y);

			baubles.Add(head1);

			dislocation.X += 180;
			dislocation.Y -= 140;

			head2 = new BBossFrog(ObjectManager.spriteDict[ObjectArt.bMooseHead2],
				Vector2.Zero);

			head2.maxDislocation = new Vector2(dislocation.X, dislocation.Y);

			baubles.Add(head2);

			dislocation.X += 325;
			dislocation.Y += 35;

			head3 = new BBossFrog(ObjectManager.spriteDict[ObjectArt.bMooseHead3],
				Vector2.Zero);

			head3.maxDislocation = new Vector2(dislocation.X, dislocation.Y);

			baubles.Add(head3);

			dislocation.X += 100;
			dislocation.Y += 125;

			head4 = new BBossFrog(ObjectManager.spriteDict[ObjectArt.bMooseHead4],
				Vector2.Zero);

			head4.maxDislocation = new Vector2(dislocation.X, dislocation.Y);

			baubles.Add(head4);

			var heads = baubles.Where(b => b is BBossFrog);

			// Each head's drawn offset is its maximum offset times the current Scale.
			foreach (BBossFrog head in heads)
			{
				head.Init();
				head.dislocation = head.maxDislocation * Scale;
			}
		}

		private void SetupLayer()
		{
			baubles.Add(
				new BJellyLayer(
					ObjectManager.spriteDict[ObjectArt.bossLayer],
					Vector2.Zero)
					);
		}

		private void SetupWhirls()
		{
			baubles.Add(
				new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossWhirl],
					Vector2.Zero)
				);
		}

		private void SetupStreams()
		{
			// Scales the step from each head toward the boss Position. At 0, each stream starts at
			// its head's dislocation.
			float offset = 0;

			stream1 = new BLookingHead(
				ObjectManager.spriteDict[ObjectArt.bossStream],
				Vector2.Zero);
			stream1.dislocation = head1.dislocation + Vector2.Normalize(Position - head1.dislocation) * offset;
			stream1.angle = FindAngle(head1.dislocation);

			baubles.Add(stream1);

			stream2 = new BLookingHead(
				ObjectManager.spriteDict[ObjectArt.bossStream],
				Vector2.Zero);
			stream2.dislocation = head2.dislocation + Vector2.Normalize(Position - head2.dislocation) * offset;
			stream2.angle = FindAngle(head2.dislocation);

			baubles.Add(stream2);

			stream3 = new BLookingHead(
				ObjectManager.spriteDict[ObjectArt.bossStream],
				Vector2.Zero);
			stream3.dislocation = head3.dislocation + Vector2.Normalize(Position - head3.dislocation) * offset;
			stream3.angle = FindAngle(head3.dislocation);

			baubles.Add(stream3);

			stream4 = new BLookingHead(
				ObjectManager.spriteDict[ObjectArt.bossStream],
				Vector2.Zero);
			stream4.dislocation = head4.dislocation + Vector2.Normalize(Position - head4.dislocation) * offset;
			stream4.angle = FindAngle(head4.dislocation);

			baubles.Add(stream4);
		}

		private void SetupTentacles()
		{

			// The tentacles are kept in fields so that WhipLeft, WhipRight and the reveal
			// countdown can animate them later.
			tentacleLeft = new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossTentacleLeft],
					new Vector2(-125, -80));

			tentacleRight = new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossTentacleRight],
					new Vector2(125, -80));

			tentacleLeft.SetNextAnimType(AnimationType.Pulldown);
			tentacleRight.SetNextAnimType(AnimationType.Pulldown);

			baubles.Add(
				new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossLeg1],
					new Vector2(-140, 80)));

			baubles.Add(
				new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossLeg2],
					new Vector2(-90, 110)));

			baubles.Add(
				new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossLeg3],
					new Vector2(90, 105)));

			baubles.Add(
				new BLookingHead(
					ObjectManager.spriteDict[ObjectArt.bossLeg4],
					new Vector2(160, 80)));

			baubles.Add(tentacleLeft);
			baubles.Add(tentacleRight);

		}

		/// <summary>
		/// Rebuilds the wave as four deep clones of the moose sprite, spread across fixed X
		/// positions. It also clears any grapple that was in progress.
		/// </summary>
		public void SetupBossWave()
		{
			bossWave.Clear();

			for (int i = 0; i < 4; i++)
			{
				bossWave.Add(ObjectManager.spriteDict[ObjectArt.moose].sprite.CloneDeep() as Enemy);
			}

			// The clones start below the screen by 2.4 × Size; with Size 100 that is the screen
			// height plus 240.
			float height = Grodspelet.ScreenBounds.Height + Size * 0.6f * 4f;

			bossWave[0].Position = new Vector2(100, height);
			bossWave[1].Position = new Vector2(320, height);
			bossWave[2].Position = new Vector2(830, height);
			bossWave[3].Position = new Vector2(960, height);

			bossWave[0].Angle = 2f;
			bossWave[1].Angle = 4.5f;
			bossWave[2].Angle = 1.5f;
			bossWave[3].Angle = 5.25f;

			headStealComplete = false;
			stealTimer = 0;

			for (int i = 0; i < 4; i++)
			{
				// Each moose begins in its death state with a point on the floor line at its own
				// X, so the wave starts as corpses that SpawnMoose can revive.
				bossWave[i].death.StartDying(new Vector2(bossWave[i].Position.X, Grodspelet.ScreenBounds.Height - floorLevel), Vector2.Zero);
			}
		}

		#region Update
		public override void Init()
		{
			base.Init();
			// The Boost and Damage entries pair each tentacle animation with Idle in the shared
			// tentacle sprites.
			ObjectManager.spriteDict[ObjectArt.bossTentacleLeft].sprite.AnimationSequences.Add(AnimationType.Boost, AnimationType.Idle);
			ObjectManager.spriteDict[ObjectArt.bossTentacleRight].sprite.AnimationSequences.Add(AnimationType.Boost, AnimationType.Idle);
			ObjectManager.spriteDict[ObjectArt.bossTentacleLeft].sprite.AnimationSequences.Add(AnimationType.Damage, AnimationType.Idle);
			ObjectManager.spriteDict[ObjectArt.bossTentacleRight].sprite.AnimationSequences.Add(AnimationType.Damage, AnimationType.Idle);
			maxSize = Size;
			Size = maxSize * Scale;

			stealTime = 1000;
			scaleSpeed = 0.001f;
			scaleValues = new List<float> { 1f, 0.8f, 0.6f, 0.5f, 0.4f };

			active = false;
			MessagePasser.Subscribe((int)Msgs.bossStart, this);

			bossWave = new List<Enemy>();
			resurrectees = new List<Enemy>();
		}

		/// <summary>
		/// Timers are updated first. Then exactly one branch runs: scaling after a lost head,
		/// normal play while the boss is not dying, or moving with the camera once the ascent has
		/// started.
		/// </summary>
		public void Update(int elapsedTime, Player player)
		{
			if (active)
			{
				#region Timers
				// Revivals and the reveal only happen while the boss is alive; the steal countdown
				// below runs regardless.
				if (resurrectTimer != 0 && Alive)
				{
					resurrectTimer -= elapsedTime;

					if (resurrectTimer <= 0)
					{
						for (int i = 0; i < resurrectees.Count; i++)
						{
							resurrectees[i].Resurrect();
						}
						resurrectees.Clear();

						resurrectTimer = 0;
					}
				}

				if (revealTimer != 0 && Alive)
				{
					revealTimer -= elapsedTime;

					if (revealTimer <= 0)
					{
						SpawnMoose();

						revealTimer = 0;
					}
					else if (revealTimer <= RING_TIME)
					{
						tentacleLeft.SetNextAnimType(AnimationType.Damage);
						tentacleRight.SetNextAnimType(AnimationType.Damage);
					}
				}

				if (stealTimer != 0)
				{
					stealTimer -= elapsedTime;

					if (stealTimer <= 0)
					{
						headStealComplete = true;
					}
				}
				#endregion
				if (isScaling)
				{
					UpdateStreams();

					Scale += scaleSpeed * elapsedTime;
					// Example: with maxSize 200, Scale going from 0.40 to 0.41 makes Size go from
					// 80 to 82, which moves the boss up by 1.7.
					float movement = (maxSize * Scale - Size) * damageDislocation;
					Position.Y -= movement;
					Size = maxSize * Scale;

					Tint.A -= (byte)(elapsedTime * 0.2);

					var lookingHeads = baubles.Where(b => b is BLookingHead).Cast<BLookingHead>();

					foreach (BLookingHead b in lookingHeads)
					{
						if (b is BBossFrog)
						{
							b.dislocation = (b as BBossFrog).maxDislocation * Scale;
						}
						else
						{
							// The non-head baubles are moved down by the same amount the boss
							// moved up, so Position + dislocation keeps them where they were on
							// screen.
							b.dislocation.Y += movement;
						}
					}

					if (Scale >= scaleValues[headCount])
					{
						isScaling = false;
					}
				}
				else if (!GameState.BossIsDying)
				{
					// Wobble returns the current offset, not a step, and that offset is added to
					// Scale on every frame.
					Scale += Wobble(elapsedTime);

					var heads = baubles.Where(b => b is BBossFrog);
					foreach (BBossFrog head in heads)
					{
						head.dislocation = head.maxDislocation * Scale;
					}

					foreach (IBauble b in baubles)
					{
						b.Update(elapsedTime, this);
					}

					if (isSpawningStuff)
					{
						// A new spawn happens only when no wave enemy is alive and no revival is
						// pending.
						if (bossWave.Count(e => e.Alive) == 0 && resurrectTimer == 0)
						{
							switch (headCount)
							{
								case 4:
									SpawnEnemy(ObjectArt.jelly);
									break;
								case 3:
									if (alternateSpawn)
									{
										SpawnEnemy(ObjectArt.jelly);
									}
									else
									{
										SpawnMoose();
										SpawnMoose();
									}
									break;
								case 2:
									SpawnEnemy(ObjectArt.jelly);
									SpawnMoose();
									break;
								case 1:
									if (alternateSpawn)
									{
										SpawnEnemy(ObjectArt.jelly);
									}
									else
									{
										SpawnMoose();
										SpawnMoose();
									}
									break;
							}

							alternateSpawn = !alternateSpawn;
						}
					}
					else
					{
						// While rising, the boss and its wave move with the camera, at
						// CamMovement.Y per ms.
						Position.Y -= GameState.CamMovement.Y * elapsedTime;
						bossWave.ForEach(b => b.Position.Y -= GameState.CamMovement.Y * elapsedTime);

						// The rise stops at the floor line minus Size * 0.4. For example, with
						// screen height 720, floorLevel 150 and Size 80 it stops at 538.
						if (Position.Y <= Grodspelet.ScreenBounds.Height - floorLevel - Size * scaleValues.Last())
						{
							isSpawningStuff = true;
							originalPosition = Position;

							for (int i = 0; i < 4; i++)
							{
								bossWave[i].Position.Y = Grodspelet.ScreenBounds.Height - floorLevel;
							}
							MessagePasser.Send(new Message((int)Msgs.sendMooseWave));
						}
					}
				}
				else if (GameState.ascentStarted)
				{
					Position.Y -= GameState.CamMovement.Y * elapsedTime;
					// Raising floorLevel keeps the wave's ground line moving along with the
					// camera.
					floorLevel += (int)Math.Ceiling(GameState.CamMovement.Y * elapsedTime);
					bossWave.ForEach(b => b.Position.Y -= GameState.CamMovement.Y * elapsedTime);
				}
			}
		}

		/// <summary>
		/// With 16 ms frames, each step is 0.000032, so one pass from -maxWob to +maxWob takes 50
		/// frames.
		/// </summary>
		private float Wobble(int elapsed)
		{
			if (wobble > maxWob)
			{
				wobblingUp = false;
			}
			else if (wobble < -maxWob)
			{
				wobblingUp = true;
			}

			if (wobblingUp)
			{
				wobble += wobSpeed * elapsed;
			}
			else
			{
				wobble -= wobSpeed * elapsed;
			}

			return wobble;
		}

		/// <summary>
		/// Called only while scaling: a lost head's stream is removed, and the other streams follow
		/// their heads.
		/// </summary>
		private void UpdateStreams()
		{
			if (!head1.isVisible)
			{
				baubles.Remove(stream1);
			}
			else
			{
				stream1.dislocation = head1.dislocation;
			}

			if (!head2.isVisible)
			{
				baubles.Remove(stream2);
			}
			else
			{
				stream2.dislocation = head2.dislocation;
			}

			if (!head3.isVisible)
			{
				baubles.Remove(stream3);
			}
			else
			{
				stream3.dislocation = head3.dislocation;
			}

			if (!head4.isVisible)
			{
				baubles.Remove(stream4);
			}
			else
			{
				stream4.dislocation = head4.dislocation;
			}
		}

		/// <summary>
		/// Tests enemy p against each visible head. A touch starts a grapple, unless p is already
		/// locked. A grapple that has finished turns into a lost head. Returns true when a head was
		/// lost.
		/// </summary>
		public bool CheckBossHeads(Enemy p)
		{
			for (int i = 0; i < baubles.Count; i++)
			{
				if (baubles[i] is BBossFrog)
				{
					var head = baubles[i] as BBossFrog;

					if (head.isVisible)
					{
						float separation = p.Size + head.SpriteSize;

						float deltaX = p.Position.X - (Position.X + head.dislocation.X);
						float deltaY = p.Position.Y - (Position.Y + head.dislocation.Y);

						// Circle overlap test: the squared distance is compared with the squared
						// sum of the two sizes.
						if (separation * separation > deltaX * deltaX + deltaY * deltaY && !p.lockPosition)
						{
							stealTimer = stealTime;
							head.sprite.SetNextAnimType(AnimationType.Grappled);
							p.lockPosition = true;
							// The tuple holds a per-millisecond vector and stealTime. The vector
							// is the head-to-enemy offset, plus 40 units along p's velocity turned
							// a quarter turn, divided by stealTime.
							MessagePasser.Send(
								new Message((int)Msgs.bossHeadSteal,
									new BasicParts.Tuple<Vector2, int>(
									-(Position + head.dislocation - p.Position + Vector2.Normalize(Vector2.Transform(p.Velocity, Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.PiOver2))) * 40) / stealTime,
									stealTime),
									p,
									head));
							p.Velocity = p.modVelocity = Vector2.Zero;
						}

						// Finishing requires both the expired timer and a head still in its
						// Grappled animation.
						if (headStealComplete && head.sprite.CurrentAnimationType == AnimationType.Grappled)
						{
							// Any enemy that is not a jelly is cloned as a moose. The clone joins
							// the wave, and the original p is killed through a die message.
							Enemy clone = ObjectManager.spriteDict[p.Art == ObjectArt.jelly ? ObjectArt.jelly : ObjectArt.moose].sprite.CloneDeep() as Enemy;
							clone.Position = p.Position;
							clone.Angle = p.Angle;
							clone.Alive = true;
							clone.Scale = p.Scale;
							clone.SetAnimation(p.CurrentAnimationType, p.CurrentAnimationDir);

							isScaling = true;
							bossWave.Add(clone);

							MessagePasser.Send(
								new Message((int)Msgs.headStealComplete,
									null,
									this));

							MessagePasser.Send(
								new Message((int)Msgs.die,
									p,
									this));

							headCount--;
							head.isVisible = false;
							alternateSpawn = true;

							// Each remaining count sets off its own event and adds two whirls. At
							// 3 heads the reveal starts, at 2 a jelly spawns, at 1 a moose is
							// queued, and at 0 the boss dies.
							switch (headCount)
							{
								case 3:
									revealTimer = REVEAL_TIME;
									Reveal();
									baubles.Add(new BLookingHead(
										ObjectManager.spriteDict[ObjectArt.bossWhirl],
										new Vector2(-50, -50)));

									baubles.Add(new BLookingHead(
											ObjectManager.spriteDict[ObjectArt.bossWhirl],
											new Vector2(60, -50)));
									break;
								case 2:
									SpawnEnemy(ObjectArt.jelly);
									baubles.Add(new BLookingHead(
										ObjectManager.spriteDict[ObjectArt.bossWhirl],
										new Vector2(-120, -10)));

									baubles.Add(new BLookingHead(
										ObjectManager.spriteDict[ObjectArt.bossWhirl],
										new Vector2(90, -70)));
									break;
								case 1:
									SpawnMoose();
									baubles.Add(new BLookingHead(
										ObjectManager.spriteDict[ObjectArt.bossWhirl],
										new Vector2(-25, -100)));

									baubles.Add(new BLookingHead(
										ObjectManager.spriteDict[ObjectArt.bossWhirl],
										new Vector2(20, -100)));
									break;
								case 0:
									Die();
									return true;
							}

							

							headStealComplete = false;
							stealTimer = 0;

							return true;
						}
					}
				}
			}
			return false;
		}

		private void Reveal()
		{
			MessagePasser.Send(new Message((int)Msgs.startBossMusic, "BossMusic", this));
			MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "Background", this));
		}

		/// <summary>
		/// Spawns above the screen on the side away from the player. If the player is right of
		/// centre, the X is -2 × Size; otherwise it is 2 × Size past the right edge.
		/// </summary>
		private void SpawnEnemy(ObjectArt art)
		{
			Enemy enemy = ObjectManager.spriteDict[art].sprite.CloneDeep() as Enemy;
			enemy.Position = new Vector2(ObjectManager.PlayerPosition.X > Grodspelet.ScreenBounds.Center.X ? -enemy.Size * 2f : Grodspelet.ScreenBounds.Width + enemy.Size * 2f, -enemy.Size * 2);
			enemy.Alive = true;
			bossWave.Add(enemy);
		}

		private void SpawnMoose()
		{
			// Only a dead, still, unqueued moose can be revived; with none in the wave, none is.
			// The start index counts only moose but walks the whole wave.
			Func<Enemy, bool> revivable = e => !e.Alive && !resurrectees.Contains(e) && e.Velocity.Length() == 0 && e.Art == ObjectArt.moose;
			if (!bossWave.Any(revivable))
				return;
			// Example: with 4 moose and 2 jellies, the start is in 0..3, and the walk wraps from
			// index 5 back to 0.
			int current = HelperMachine.Random.Rand.Next(bossWave.Count(e => e.Art == ObjectArt.moose));

			while (!revivable(bossWave[current]))
			{
				current = (current == bossWave.Count - 1 ? 0 : current + 1);
			}

			// Each new queueing restarts the shared timer, so all queued moose revive 500 ms after
			// the latest one.
			resurrectTimer = RESURRECT_TIME;
			resurrectees.Add(bossWave[current]);

			// The tentacle on the moose's side of the boss whips.
			if (bossWave[current].Position.X < Position.X)
			{
				WhipLeft();
			}
			else
			{
				WhipRight();
			}
		}

		/// <summary>
		/// Plays Boost, which Init pairs with Idle in the tentacle sprite.
		/// </summary>
		public void WhipLeft()
				{
					tentacleLeft.SetAnimation(AnimationType.Boost, AnimationDir.None);
				}

		public void WhipRight()
				{
					tentacleRight.SetAnimation(AnimationType.Boost, AnimationDir.None);
				}

		#endregion
		#endregion
		#region ISubscriber Members

		public override void Receive(Message msg)
		{
			switch (msg.msgType)
			{
				case (int)Msgs.bossStart:
					active = true;
					// restartWave is subscribed only here, so restarts are handled only after the
					// boss has started.
					MessagePasser.Subscribe((int)Msgs.restartWave, this);
					SetupBossWave();
					break;
				case (int)Msgs.restartWave:
					if ((bool)msg.extraInfo)
					{
						MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "Background", this));
						MessagePasser.Send(new Message((int)Msgs.startBossMusic, "Background", this));
						SetNextAnimType(AnimationType.Pulldown);
						// A restart returns the boss to its smallest scale, 0.4. SetupBaubles then
						// resets headCount to 4.
						Scale = scaleValues.Last();
						Size = maxSize * Scale;
						Tint = new Color(255, 255, 255, 200);
						isScaling = false;
						Position = originalPosition;
						SetupBossWave();
						SetupBaubles();
					}
					break;
			}
		}

		#endregion

		/// <summary>
		/// Does nothing and returns false if the player is dead. Otherwise it stops three music
		/// tracks and plays death animations. Living wave enemies get a die message when
		/// CheckScreenBounds returns true; the rest die directly.
		/// </summary>
		public override bool Die()
		{
			if (!ObjectManager.player.Alive)
			{
				return false;
			}

			MessagePasser.Send(new Message((int)Msgs.glowOff));

			MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "BossMusic", this));
			MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "Background", this));
			MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "themeSong", this));

			WhipLeft();
			WhipRight();

			foreach (IBauble bauble in baubles)
			{
				bauble.SetNextAnimType(AnimationType.Death);
			}

			foreach (Enemy e in bossWave.Where(en => en.Alive))
			{
				if (e.CheckScreenBounds())
				{
					MessagePasser.Send(new Message((int)Msgs.die, e, e));
				}
				else
				{
					e.isGrabbing = false;
					e.Die();
				}
			}

			ObjectManager.player.isGrabbed = false;
			Luminous = false;

			return true;
		}

		/// <summary>
		/// Returns the same instance, so a deep clone of the boss shares all of its state.
		/// </summary>
		public override IAttribute CloneDeep()
		{
			return this;
		}
	}
}
