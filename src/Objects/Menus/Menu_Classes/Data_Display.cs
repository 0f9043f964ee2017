/*
 * Renders a detail panel for whichever object is focused: an item, a ship template, a mission, a
 * multiplayer server entry or a player profile. Setting ItemFocus queues a job on the UI thread.
 * That job holds the graphics lock, draws the panel into a fresh render target through
 * RenderDataDisplay, and then swaps the target in as the cached texture, disposing the old one.
 * Draw only blits that cached texture, or a half-transparent fill while nothing is focused or no
 * texture exists yet. RenderDataDisplay draws a header with a type label and thumbnail, then the
 * rows built by GetDataFromItem from the bottom up, then the name, then a red frame. GetColour
 * turns numbers into red, blue or olive for those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.Data;
using SpaceSalvagerBeta.Objects.Data.Ships;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Health;
using SpaceSalvagerBeta.Objects.Data.Ships.Modules.Weapons;
using SpaceSalvagerBeta.Objects.Missions;
using SpaceSalvagerBeta.Objects.ResourceObjects;
using SpaceSalvagerBeta.Objects.Ships.Ships;
using SpaceSalvagerBeta.Utilities;

namespace SpaceSalvagerBeta.Objects.Menus.Menu_Classes {
  /// <summary>
  /// The panel shows a snapshot image of the focused object, so values such as expiry times only
  /// refresh when a different object is assigned to ItemFocus.
  /// </summary>
  public class Data_Display : SubMenu {
    /// <summary>
    /// Updated at once when ItemFocus is set, while mDataTexture only changes when the queued job
    /// runs. Until then Draw can show the previous object's image.
    /// </summary>
    private object mItemFocus;
    /// <summary>
    /// Owned by this panel: each new render replaces it and disposes the previous one.
    /// </summary>
    private Texture2D mDataTexture;

    public object ItemFocus {
      get { return mItemFocus; }

      set {
        // For object-typed operands, != is reference comparison, so assigning the same instance
        // again does not re-render, but a different instance with equal contents does.
        if (value != mItemFocus) {
          mItemFocus = value;

          // The lambda renders the captured value rather than re-reading mItemFocus, so each job
          // draws the object it was queued for.
          ComponentOwner.Game.SalvagerServices.QueueUIThread(ComponentOwner, new SalvagerServices.SalvagerAsyncOperation(
            () => {
              try {
                // The lock covers render target creation, drawing and the texture swap, and is
                // released in the outer finally even when one of those throws.
                SalvagerGame.GraphicsLock.Lock();

                // Sized to the panel, so the finished texture maps one-to-one onto Bounds in Draw.
                RenderTarget2D render = new RenderTarget2D(ComponentOwner.GraphicsDevice,
                  Bounds.Width, Bounds.Height);

                using (SpriteBatch renderer = new SpriteBatch(ComponentOwner.GraphicsDevice)) {
                  renderer.GraphicsDevice.SetRenderTarget(render);
                  renderer.GraphicsDevice.Clear(DrawManager.SpaceColour);

                  // RenderDataDisplay positions everything in screen coordinates from Bounds. This
                  // translation shifts them into the texture. For example, with Bounds at (100,
                  // 50), a point drawn at (100, 50) lands at texture pixel (0, 0).
                  renderer.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null,
                    Matrix.CreateTranslation(-new Vector3(Bounds.X, Bounds.Y, 0.0F)));

                  // Drawing errors are logged here, and the finally still ends the batch and
                  // restores the back buffer. Without it the device would keep targeting the
                  // render target.
                  try {
                    if (value != null) {
                      RenderDataDisplay(renderer, value);
                    }
                  } catch (Exception err) { ComponentOwner.Game.Log(err.ToString()); } finally {
                    renderer.End();
                    renderer.GraphicsDevice.SetRenderTarget(null);
                  }
                }

                // The old texture is disposed only after the new one is finished, so Draw never
                // points at a disposed texture while the lock is held.
                if (mDataTexture != null) {
                  mDataTexture.Dispose();
                }

                mDataTexture = render;
              } catch (Exception err) { ComponentOwner.Game.Log(err.ToString()); } finally {
                SalvagerGame.GraphicsLock.Unlock();
              }
            }));
        }
      }
    }

    public Data_Display(Rectangle bounds, RootMenu root) 
      : base(GetBounds(bounds), root) {}

    protected override void Draw(SpriteBatch renderer) {
      if (mItemFocus == null || mDataTexture == null) {
        Rectangle texBounds = new Rectangle();
        Texture2D whitePixel = TextureManager.GetSpriteData("Blank", out texBounds, out texBounds);

        // Placeholder while nothing is focused or the first render has not finished: the blank
        // sprite tinted with the background colour at 0.5 alpha.
        renderer.Draw(whitePixel, Bounds, texBounds, Tools.PremultiplyAlpha(DrawManager.SpaceColour, 0.5F));
      } else {
        renderer.Draw(mDataTexture, Bounds, Color.White);
      }

      base.Draw(renderer);
    }

    /// <summary>
    /// Builds the (label, value text, value colour) rows for the lower half of the panel, choosing
    /// by runtime type. Subclass tests sit inside their base-class branch: armour and shields under
    /// health, mass drivers and lasers under weapons, active ships under ship templates. Any other
    /// type yields an empty array.
    /// </summary>
    private Tuple<string, string, Color>[] GetDataFromItem(object obj) {
      List<Tuple<string, string, Color>> output = new List<Tuple<string, string, Color>>();

      if (obj is ItemData) {
        ItemData data = obj as ItemData;

        // skill records whether the player's matching attribute reaches PointRequirement and
        // colours the certification row. unit is the suffix of the "For Next" row.
        bool skill = false;
        string unit = string.Empty;

        Tuple<string, Color> type = GetTypeName(data);

        // The "#,###,##0" format groups thousands and always keeps one digit, so 12345.6 becomes
        // "12,346" and 0 becomes "0".
        output.Add(new Tuple<string, string, Color>("Mass", data.Mass.ToString("#,###,##0") + " T", Color.White));

        if (data is EngineData) {
          skill = data.PointRequirement <= ComponentOwner.Player.Player.GetAttribute("Engines");
          output.Add(new Tuple<string, string, Color>("Output", (data as EngineData).GetOutput(ComponentOwner.Player.Player).ToString("#,###,##0") + " N", type.Item2));
          unit = " Hours";
        } else if (data is HealthData) {
          output.Add(new Tuple<string, string, Color>("Health", (data as HealthData).GetHealth(ComponentOwner.Player.Player).ToString("#,###,##0") + " HP", type.Item2));

          if (data is ArmourData) {
            skill = data.PointRequirement <= ComponentOwner.Player.Player.GetAttribute("Armour");
            output.Add(new Tuple<string, string, Color>("Polarisation", ((data as ArmourData).GetPolarisation(ComponentOwner.Player.Player) * 100F).ToString("#,###,##0.00") + " %", type.Item2));
          } else if (data is ShieldData) {
            skill = data.PointRequirement <= ComponentOwner.Player.Player.GetAttribute("Shield");
            output.Add(new Tuple<string, string, Color>("Recharge Delay", (data as ShieldData).GetRechargeDelay(ComponentOwner.Player.Player).ToString("#,###,##0.00") + " s", type.Item2));
            // Time to refill the shield from empty is health divided by RechargeAmount. For
            // example, 500 HP at 25 per tick gives 20.00 s. The cast to float makes this a float
            // division.
            float time = (float)(data as ShieldData).GetHealth(ComponentOwner.Player.Player) / (data as ShieldData).RechargeAmount;
            output.Add(new Tuple<string, string, Color>("Recharge Time", time.ToString("#,###,##0.00") + " s", type.Item2));
          }

          unit = " Damage";
        } else if (data is WeaponData) {
          WeaponData weapon = data as WeaponData;

          float rof = weapon.GetROF(ComponentOwner.Player.Player);
          float damage = weapon.GetDamage(ComponentOwner.Player.Player);

          // Only the label is replaced, keeping the item colour, so the certification row reads
          // "Weapon Certification" instead of a two-line name such as "Mass\nDriver".
          type = new Tuple<string, Color>("Weapon", type.Item2);

          skill = data.PointRequirement <= ComponentOwner.Player.Player.GetAttribute("Weapons");
          output.Add(new Tuple<string, string, Color>("Rate of Fire", rof.ToString("#,###,##0.00") + " s", type.Item2));
          output.Add(new Tuple<string, string, Color>("Damage (volley)", damage.ToString("#,###,##0") + " HP", type.Item2));

          if (data is MassDriverData) {
            MassDriverData massDriver = weapon as MassDriverData;

            // The reload time is spread across each shot of the magazine. For example, damage 100,
            // rate 0.5 s, reload 3 s and magazine 6 give 100 / (0.5 + 3 / 6) = 100.00 HP per
            // second.
            output.Add(new Tuple<string, string, Color>("Damage (per second)", (damage / (rof + massDriver.GetReloadTime(ComponentOwner.Player.Player) / massDriver.MagazineCapacity)).ToString("#,###,##0.00") + " HP", type.Item2));
            output.Add(new Tuple<string, string, Color>("Magazine Capacity", (data as MassDriverData).MagazineCapacity.ToString("#,###,##0"), type.Item2));
            output.Add(new Tuple<string, string, Color>("Reload Time", (data as MassDriverData).GetReloadTime(ComponentOwner.Player.Player).ToString("#,###,##0.00") + " s", type.Item2));
          } else if (data is LaserData) {
            LaserData laser = weapon as LaserData;

            // Lasers drop the generic "Rate of Fire" row, found by its label. Only the first match
            // is removed.
            for (int i = 0; i < output.Count; i++) {
              if (output[i].Item1 == "Rate of Fire") {
                output.RemoveAt(i);
                break;
              }
            }

            float time = laser.GetHeatPerShot(ComponentOwner.Player.Player);
            // time is 10 divided by heat per shot, shown as "Constant Fire". The DPS below scales
            // damage per second by time / (time + 10). For example, heat 2 gives 5 s; with damage
            // 50 and rate 0.25 s that is 200 × 5 / 15 = 66.67.
            time = 10F / time;

            output.Add(new Tuple<string, string, Color>("Damage (per second)", (damage / rof * (time / (time + 10F))).ToString("#,###,##0.00") + " HP", type.Item2));
            output.Add(new Tuple<string, string, Color>("Constant Fire", time.ToString("#,###,##0.00") + " s", type.Item2));
          }

          unit = " Kills";
        } else if (data is TemplateShipData) {
          PlayerData player = ComponentOwner.Player.Player;
          // Ships compare PointRequirement with the player's level rather than an attribute. This
          // branch returns early, so ships never get the specialisation, certification or cost
          // rows.
          skill = data.PointRequirement <= player.Level;

          // The requirement row counts as met only when CanBuildShip succeeds and the level check
          // passes as well.
          bool certified = player.CanBuildShip(data as TemplateShipData) && skill;

          output.Add(new Tuple<string, string, Color>("Hull", (data as TemplateShipData).Hull.ToString("#,###,##0") + " HP", Color.White));
          output.Add(new Tuple<string, string, Color>("Max Weapons", (data as TemplateShipData).MaxWeapons.ToString("#,###,##0"), Color.White));

          if (data is ActiveShipData) {
            int totalcargo = 0;
            // Cargo used is the sum of Size over every cargo item. The colour then compares that
            // sum with the range 0 to CargoCapacity.
            foreach (ItemData item in ((ActiveShipData)data).ForEachCargo())
              totalcargo += item.Size;

            output.Add(new Tuple<string, string, Color>("Cargo Bay Used", totalcargo.ToString("#,###,##0") + " / " + (data as TemplateShipData).CargoCapacity.ToString("#,###,##0") + " m³", GetColour(totalcargo, 0, (data as TemplateShipData).CargoCapacity)));
            unit = " Hours";
          } else {
            output.Add(new Tuple<string, string, Color>("Cargo Bay", (data as TemplateShipData).CargoCapacity.ToString("#,###,##0") + " m³", Color.White));
            output.Add(new Tuple<string, string, Color>("Requirements", certified ? "Met" : "Not Met", certified ? Color.Olive : Color.Orange));
            // The metal requirement is met by the combined stock of tungsten, aluminium and iron,
            // not by any single one.
            output.Add(new Tuple<string, string, Color>("Metals", (data as TemplateShipData).MetalRequirement.ToString("#,###,##0") + " m³", player.GetResource("Tungsten") + player.GetResource("Aluminium") + player.GetResource("Iron") >= (data as TemplateShipData).MetalRequirement ? Color.Olive : Color.Orange));
            output.Add(new Tuple<string, string, Color>("Electronics", (data as TemplateShipData).ElectronicRequirement.ToString("#,###,##0") + " m³", player.GetResource("Electricals") >= (data as TemplateShipData).ElectronicRequirement ? Color.Olive : Color.Orange));
            output.Add(new Tuple<string, string, Color>("Machinery", (data as TemplateShipData).MachineryRequirement.ToString("#,###,##0") + " m³", player.GetResource("Machinery") >= (data as TemplateShipData).MachineryRequirement ? Color.Olive : Color.Orange));
            output.Add(new Tuple<string, string, Color>("Pilot Grade", (data as TemplateShipData).PointRequirement.ToString(), skill ? Color.Olive : Color.Orange));
          }

          return output.ToArray();
        }

        output.Add(new Tuple<string, string, Color>("Specialisation", data.SpecialisationLevel.ToString("#,###,##0") + " / 3", Color.White));

        if (data.SpecialisationLevel < 3) {
          // The rank threshold for the next level is indexed by the current level, and the current
          // rank is subtracted from it. For example, thresholds [10, 30, 60] at level 1 with rank
          // 18 show 12. The index is only read while the level is below 3.
          float required = data.SpecialisationRanks()[data.SpecialisationLevel] - data.SpecialisationRank;

          output.Add(new Tuple<string, string, Color>("For Next", required.ToString("#,###,##0") + unit, Color.White));
        }

        output.Add(new Tuple<string, string, Color>(type.Item1 + " Certification", data.PointRequirement.ToString("#,###,##0"), skill ? Color.Olive : Color.Orange));
        output.Add(new Tuple<string, string, Color>("Cost", data.Cost.ToString("#,###,##0") + " c", Color.CornflowerBlue));
      } else if (obj is Mission) {
        Mission mission = obj as Mission;

        Color destinationColour = Color.White;
        // Uses the first region whose name matches, falling back to white when none does. The
        // start region below is looked up the same way.
        foreach (RegionData region in DataManager.Regions) {
          if (region.Name == mission.Destination.Region) {
            destinationColour = region.Colour;

            break;
          }
        }

        Color startColour = Color.White;
        foreach (RegionData region in DataManager.Regions) {
          if (region.Name == mission.Start.Region) {
            startColour = region.Colour;

            break;
          }
        }

        output.Add(new Tuple<string, string, Color>("Issued By", mission.Start.Name, startColour));
        output.Add(new Tuple<string, string, Color>("Destination", mission.Destination.Name, destinationColour));
        output.Add(new Tuple<string, string, Color>("Region", mission.Destination.Region, destinationColour));

        // A row is added for each sector named after the player's station. Jumps are FindDistance
        // + 1. The colour compares the sectors left over against thirds of the total. For example,
        // with 30 sectors, 5 jumps give 25 (olive), 15 jumps give 15 (blue) and 25 jumps give 5
        // (red).
        foreach (SectorData sector in DataManager.Sectors) {
          if (sector.Name == ComponentOwner.Player.Player.Station) {
            int targetDist = DataManager.FindDistance(sector, mission.Destination) + 1;
            int total = DataManager.Sectors.Length;

            output.Add(new Tuple<string, string, Color>("Distance", targetDist.ToString("#0 Jumps"), GetColour(total - targetDist, total / 3F, total / 3F * 2F)));
          }
        }

        // The expiry value is divided by 60 to give minutes, and the row appears only while it is
        // positive. Under 20 minutes is red, over 40 is olive, and anything in between is blue.
        float expire = ComponentOwner.Game.MissionManager.GetMissionExpiry(mission) / 60F;

        if (expire > 0F) {
          output.Add(new Tuple<string, string, Color>("Offer Expires", expire.ToString("#0 mins"), GetColour(expire, 20F, 40F)));
        }

        if (mission is Harvest_Mission) {
          Harvest_Mission harvest = mission as Harvest_Mission;

          // A CurrentCount of zero or less shows MaxUnitCount as the target count. The colour uses
          // the number already cleared, MaxUnitCount − CurrentCount, within 0 to MaxUnitCount.
          int count = harvest.CurrentCount > 0 ? harvest.CurrentCount : Harvest_Mission.MaxUnitCount;
          output.Add(new Tuple<string, string, Color>("Targets", count.ToString("#,##0"), GetColour(Harvest_Mission.MaxUnitCount - harvest.CurrentCount, 0, Harvest_Mission.MaxUnitCount)));
        }

        float time = mission.TimeLeft / 60F;

        output.Add(new Tuple<string, string, Color>("Time Allotted", time.ToString("#0 mins"), GetColour(time, 20F, 40F)));

        output.Add(new Tuple<string, string, Color>("Difficulty", mission.Difficulty.ToString(), Color.Olive));
        output.Add(new Tuple<string, string, Color>("EXP Gain", mission.GetXP().ToString("#,###,##0 EXP"), Color.Orange));
        output.Add(new Tuple<string, string, Color>("Reward", mission.GetReward().ToString("#,###,##0 c"), Color.CornflowerBlue));
      } else if (obj is Components.Multiplayer.Client.ServerInfo) {
        Components.Multiplayer.Client.ServerInfo serverInfo = (Components.Multiplayer.Client.ServerInfo)obj;

        // The colour uses free slots against a quarter of capacity. For example, 30 of 32 players
        // leaves 2 free, which is under 8 and so red.
        output.Add(new Tuple<string, string, Color>("Players", serverInfo.CurrentPopulation + " / " + serverInfo.MaxPopulation, GetColour(serverInfo.MaxPopulation - serverInfo.CurrentPopulation, serverInfo.MaxPopulation * 0.25F, serverInfo.MaxPopulation)));
        // Latency is inverted against 128. For example, 40 ms gives 88 (blue) and 100 ms gives 28,
        // which is below 64 (red).
        output.Add(new Tuple<string, string, Color>("Latency", serverInfo.Latency.ToString("#,###,##0 ms"), GetColour(128F - serverInfo.Latency, 64, 128)));
        output.Add(new Tuple<string, string, Color>("Port", serverInfo.IPEndPoint.Port.ToString(), Color.White));
      } else if (obj is PlayerData) {
        PlayerData profile = obj as PlayerData;

        output.Add(new Tuple<string, string, Color>("Pilot Grade", "Grade " + profile.Level, Color.Olive));
        // Shows the XP still needed for the next level, or "Max Grade" once the level reaches
        // DataManager.GetMaxLevel().
        output.Add(new Tuple<string, string, Color>("Next Grade", profile.Level < DataManager.GetMaxLevel() ? (DataManager.GetRequiredXP(profile.Level + 1) - profile.XP).ToString("###,###,##0") + " EXP" : "Max Grade", Color.Orange));
        output.Add(new Tuple<string, string, Color>("Credits", profile.Credits.ToString("###,###,##0") + " c", Color.CornflowerBlue));

        // A profile with zero play time gets the "New Profile" row instead of a docked time.
        if (profile.TimePlayed.TotalSeconds != 0) {
          // Hours since LastPlayed. Under 24 they are shown as hours, otherwise divided by 24 and
          // shown as days. For example, 36 hours shows "1.5 days".
          float dock = (float)new TimeSpan(DateTime.Now.Ticks - profile.LastPlayed.Ticks).TotalHours;

          if (dock < 24F) {
            output.Add(new Tuple<string, string, Color>("Docked For", dock.ToString("#0.## hrs"), Color.White));
          } else {
            output.Add(new Tuple<string, string, Color>("Docked For", (dock / 24F).ToString("###,###,###.## days"), Color.White));
          }
        } else {
          output.Add(new Tuple<string, string, Color>("New Profile", string.Empty, Color.White));
        }
      }

      return output.ToArray();
    }

    /// <summary>
    /// Returns the header label and the tint for the thumbnail. Items use their item colour, and
    /// every other type uses white. A "\n" splits the label over two header lines. A weapon subtype
    /// or harvest target that matches no case falls through with an empty label.
    /// </summary>
    private Tuple<string, Color> GetTypeName(object item) {
      string str = string.Empty;
      Color colour = Color.White;

      if (item is ItemData) {
        colour = DataManager.GetItemColour(item as ItemData);

        if (item is EngineData) {
          str = "Engine";
        } else if (item is ArmourData) {
          str = "Armour";
        } else if (item is ShieldData) {
          str = "Shield";
        } else if (item is WeaponData) {
          if (item is PlasmaCannonData) {
            str = "Plasma\nCannon";
          } else if (item is MassDriverData) {
            str = "Mass\nDriver";
          } else if (item is LaserData) {
            str = "Laser";
          }
        } else if (item is TemplateShipData) {
          str = "Space\nShip";
        }
      } else if (item is Mission) {
        if (item is Harvest_Mission) {
          Harvest_Mission mission = item as Harvest_Mission;

          // The category comes from the harvest target's type: asteroid, salvage, ship or beacon,
          // tested in that order. GetName and GetThumbnail test these four types in the same
          // order.
          if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), mission.TargetType)) {
            return new Tuple<string, Color>("Mining", Color.White);
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), mission.TargetType)) {
            return new Tuple<string, Color>("Harvesting", Color.White);
          } else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), mission.TargetType)) {
            return new Tuple<string, Color>("Clear Cartel", Color.White);
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), mission.TargetType)) {
            return new Tuple<string, Color>("Exploration", Color.White);
          }
        } else if (item is Transport_Mission) {
          return new Tuple<string, Color>("Transport", Color.White);
        }
      } else if (item is Components.Multiplayer.Client.ServerInfo) {
        return new Tuple<string, Color>("Server", Color.White);
      } else if (item is PlayerData) {
        return new Tuple<string, Color>("Profile", Color.White);
      }

      return new Tuple<string, Color>(str, colour);
    }

    /// <summary>
    /// Gives the title line above the rows. A mission name combines a verb with its destination. A
    /// profile shows the name of its first ship. Unsupported types, including a harvest mission
    /// whose target matches none of the four cases, throw NotSupportedException.
    /// </summary>
    private string GetName(object item) {
      if (item is ItemData) {
        return (item as ItemData).Name;
      } else if (item is Mission) {
        if (item is Harvest_Mission) {
          Harvest_Mission mission = item as Harvest_Mission;

          if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), mission.TargetType)) {
            return "Mine " + mission.Destination.Name;
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), mission.TargetType)) {
            return "Harvest " + mission.Destination.Name;
          } else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), mission.TargetType)) {
            return "Clear " + mission.Destination.Name;
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), mission.TargetType)) {
            return "Explore " + mission.Destination.Name;
          }
        } else if (item is Transport_Mission) {
          return "Transport to " + (item as Mission).Destination.Name;
        }
      } else if (item is Components.Multiplayer.Client.ServerInfo) {
        return ((Components.Multiplayer.Client.ServerInfo)item).Name;
      } else if (item is PlayerData) {
        return (item as PlayerData).GetShips()[0].Name;
      }

      throw new NotSupportedException("Object not supported!");
    }

    /// <summary>
    /// Returns the sprite key for the header icon, using the same type dispatch as GetName and
    /// throwing the same exception on unsupported objects.
    /// </summary>
    private string GetThumbnail(object item) {
      if (item is ItemData) {
        return DataManager.GetThumbnail(item as ItemData);
      } else if (item is Mission) {
        if (item is Harvest_Mission) {
          Harvest_Mission mission = item as Harvest_Mission;

          if (Tools.CheckTypeIsSubClassOf(typeof(Asteroid), mission.TargetType)) {
            return "asteroid_icon";
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Salvage), mission.TargetType)) {
            return "salvage_icon";
          } else if (Tools.CheckTypeIsSubClassOf(typeof(SpaceShip), mission.TargetType)) {
            return "pirate_icon";
          } else if (Tools.CheckTypeIsSubClassOf(typeof(Beacon), mission.TargetType)) {
            return "barren_icon";
          }
        } else if (item is Transport_Mission) {
          return "Lorry_1";
        }
      } else if (item is Components.Multiplayer.Client.ServerInfo) {
        return "Galaxy1";
      } else if (item is PlayerData) {
        return (item as PlayerData).GetShips()[0].SpritePath;
      }

      throw new NotSupportedException("Object not supported!");
    }

    /// <summary>
    /// Values below lower are red, values above upper are olive, and anything between them, bounds
    /// included, is blue. For example, (20, 20, 40) and (30, 20, 40) both return blue.
    /// </summary>
    private Color GetColour(float current, float lower, float upper) {
      if (current < lower) {
        return DrawManager.SpaceSalvagerRed;
      } else if (current > upper) {
        return Color.Olive;
      }

      return Color.CornflowerBlue;
    }

    private void RenderDataDisplay(SpriteBatch renderer, object item) {
      Rectangle bounds = new Rectangle();
      Texture2D whitePixel = TextureManager.GetSpriteData("Blank", out bounds, out bounds);

      SpriteFont title = FontManager.GetFont("Arial_Title").Small;
      SpriteFont mainFont = FontManager.GetFont("Arial_Standard").Big;

      SpriteFont dataFont = FontManager.GetFont("QuartzMS").Big;

      Rectangle line = Rectangle.Empty;
      Texture2D lineTexture = TextureManager.GetSpriteData("Blank", out line, out line);
      // Half the data font's line spacing sets every margin and gap. Math.Round rounds halves to
      // even, so a spacing of 25 gives round(12.5) = 12.
      int lineBuffer = (int)Math.Round(dataFont.LineSpacing * 0.5F);

      // With a null item nothing is drawn here, leaving only the background the setter cleared.
      if (item != null) {
        Vector2 writePos = new Vector2(Bounds.X + lineBuffer, Bounds.Y + lineBuffer);

        Tuple<string, Color> type = GetTypeName(item);

        renderer.Draw(whitePixel, Bounds, bounds, DrawManager.SpaceColour);

        // The position first moves down by the title's height to draw the separator under it. It
        // moves back up before the title text is drawn.
        writePos.Y += title.MeasureString(type.Item1).Y;

        DrawManager.DrawLine(renderer, lineTexture, Color.Gray, lineBuffer / 4, writePos, new Vector2(writePos.X + Bounds.Width - lineBuffer, writePos.Y), line);

        Rectangle source = Rectangle.Empty;
        Rectangle dest = Rectangle.Empty;
        Texture2D icon = TextureManager.GetSpriteData(GetThumbnail(item), out source, out dest);
        // The drawn region takes its size from the dest rectangle returned with the sprite, while
        // keeping the source position.
        source.Width = dest.Width;
        source.Height = dest.Height;

        float angle = 0F;
        // The icon is scaled to a third of the panel's inner width. For example, width 300 with
        // lineBuffer 12 gives (300 − 24) / 3 = 92, so a 46-pixel-wide sprite gets a factor of 2.
        // The icon is centred in the top-right corner, inset by twice lineBuffer.
        float factor = (Bounds.Width - lineBuffer * 2F) / 3F / source.Width;
        Vector2 position = new Vector2(Bounds.Right - source.Width * factor * 0.5F - lineBuffer * 2F, Bounds.Top + source.Height * factor * 0.5F + lineBuffer * 2F);
        Vector2 origin = new Vector2(source.Width, source.Height) * 0.5F;

        // Ship sprites are rotated a quarter turn, so width and height swap when placing the icon
        // and sizing its backing square.
        if (item is TemplateShipData) {
          angle = MathHelper.PiOver2;

          position = new Vector2(Bounds.Right - source.Height * factor * 0.5F - lineBuffer * 2F, Bounds.Top + source.Width * factor * 0.5F + lineBuffer * 2F);
          // The background-coloured square is stretched to the icon's on-screen size. It sits
          // under the icon and hides the separator line there.
          renderer.Draw(whitePixel, position, bounds, DrawManager.SpaceColour, 0F, new Vector2(bounds.Width, bounds.Height) * 0.5F, new Vector2(source.Height, source.Width) / new Vector2(bounds.Width, bounds.Height) * factor, SpriteEffects.None, 0F);
        } else {
          renderer.Draw(whitePixel, position, bounds, DrawManager.SpaceColour, 0F, new Vector2(bounds.Width, bounds.Height) * 0.5F, new Vector2(source.Width, source.Height) / new Vector2(bounds.Width, bounds.Height) * factor, SpriteEffects.None, 0F);
        }

        renderer.Draw(icon, position, source, type.Item2, angle, origin, factor, SpriteEffects.None, 0F);

        writePos.Y -= title.MeasureString(type.Item1).Y;
        renderer.DrawString(title, type.Item1, writePos, Color.White, 0F, Vector2.Zero, 1F, SpriteEffects.None, 0.9F);


        Tuple<string, string, Color>[] data = GetDataFromItem(item);

        // The rows fill upwards from the bottom edge. Walking the array from last to first leaves
        // the first row at the top. X is set absolutely for each text, so the starting X here has
        // no effect.
        writePos = new Vector2(lineBuffer, Bounds.Bottom - lineBuffer);

        for (int i = data.Length - 1; i >= 0; i--) {
          // Each row's height is measured from the label and value joined together, so one row
          // takes the height of its taller text.
          writePos.Y -= dataFont.MeasureString(data[i].Item1 + data[i].Item2).Y;

          writePos.X = Bounds.Left + lineBuffer;
          renderer.DrawString(dataFont, data[i].Item1, writePos, Color.LightBlue);

          // Values are right-aligned, leaving a lineBuffer margin from the right edge.
          writePos.X = Bounds.Right - dataFont.MeasureString(data[i].Item2).X - lineBuffer;
          renderer.DrawString(dataFont, data[i].Item2, writePos, data[i].Item3);

          writePos.Y -= lineBuffer;

          // A thin separator is drawn in the gap above each row, halfway through lineBuffer.
          DrawManager.DrawLine(renderer, lineTexture, Color.Gray, lineBuffer / 4, new Vector2(Bounds.Left + lineBuffer, writePos.Y + lineBuffer * 0.5F), new Vector2(Bounds.Right, writePos.Y + lineBuffer * 0.5F), line);
        }

        writePos.X = Bounds.Left + lineBuffer;
        // The name is placed directly above the topmost row. Where it ends up depends on how many
        // rows were produced.
        writePos.Y -= mainFont.MeasureString(GetName(item)).Y;

        renderer.DrawString(mainFont, GetName(item), writePos, Color.White);


        // The frame's edges are buffer thick and inset by half a thickness. The points run from
        // top-left down, right, up, and the modulo closes the loop. Each edge is shifted back
        // along its own direction by half its thickness, so consecutive edges overlap and fill the
        // corners.
        int buffer = lineBuffer / 2;
        Vector2[] points = new Vector2[] {
          new Vector2(Bounds.Left + buffer * 0.5F, Bounds.Top + buffer * 0.5F),
          new Vector2(Bounds.Left + buffer * 0.5F, Bounds.Bottom - buffer * 0.5F),
          new Vector2(Bounds.Right - buffer * 0.5F, Bounds.Bottom - buffer * 0.5F),
          new Vector2(Bounds.Right - buffer * 0.5F, Bounds.Top + buffer * 0.5F)
        };

        Vector2[] offsets = new Vector2[] {
          new Vector2(0F, -buffer * 0.5F),
          new Vector2(-buffer * 0.5F, 0F),
          new Vector2(0F, buffer * 0.5F),
          new Vector2(buffer * 0.5F, 0F)
        };

        for (int i = 0; i < points.Length; i++) {
          DrawManager.DrawLine(renderer, whitePixel, DrawManager.SpaceSalvagerRed, buffer, points[i] + offsets[i], points[(i + 1) % points.Length] + offsets[i], bounds);
        }
      }
    }

    /// <summary>
    /// This is static because it runs inside the base constructor call. The margin is twice the
    /// height of "A" in the controls font. If the panel would reach within that margin of the
    /// title-safe bottom, its height is cut. For example, a safe bottom of 700 with a margin of 40
    /// cuts a bottom edge at 690 back to 660.
    /// </summary>
    private static Rectangle GetBounds(Rectangle bounds) {
      int spacerBorder = (int)Math.Round(GetControlsFont().MeasureString("A").Y * 2);

      if (bounds.Bottom >= Configuration.DefaultViewport.TitleSafeArea.Bottom - spacerBorder) {
        bounds.Height -= bounds.Bottom -(Configuration.DefaultViewport.TitleSafeArea.Bottom - spacerBorder);
      }

      return bounds;
    }
  }
}
