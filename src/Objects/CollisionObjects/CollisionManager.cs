#region References

using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Objects.GameObjects;

#endregion

namespace SpaceSalvagerBeta.Objects.CollisionObjects
{
  /// <summary>
  /// The Collision Manager handles a game's Collision Components, running the
  /// collision detection algorithm and notifying the objects of their collision status.
  /// </summary>
  public class CollisionManager : GameComponent
  {
    /// <summary>
    /// Hides the base Game property with the typed game; it is null if the game is not a
    /// SalvagerGame.
    /// </summary>
    private SalvagerGame Game
    {
      get
      {
        return base.Game as SalvagerGame;
      }
    }

    /// <summary>
    /// Returns a new Collision Manager.
    /// </summary>
    /// <param name="game">A reference to the game object should be provided</param>
    public CollisionManager( SalvagerGame game ) : base( game )
    {
      // Running last in the update order lets every other component move its objects before
      // collisions are checked.
      base.UpdateOrder = Int32.MaxValue;
    }

    /// <summary>
    /// Does all required updates for collision detection.
    /// </summary>
    /// <param name="gameTime">A reference to the game time should be provided</param>
    public override void Update( GameTime gameTime )
    {
      // A multiplayer client tests only stations and gates, to dock and jump; the server tests
      // the rest.
      bool client = Game.MultiplayerClient != null;

      // A snapshot of the component list, so a level added or removed during a collision callback
      // does not break the loop.
      GameComponent[] components = new GameComponent[Game.Components.Count];
      Game.Components.CopyTo( components, 0 );

      foreach ( GameComponent component in components )
      {
        if ( component.Enabled && component is Level )
          CheckCollision( component as Level, client );
      }
    }

    /// <summary>
    /// Checks for collision amongst respective objects in a level
    /// </summary>
    /// <param name="level">A reference to a level object should be provided</param>
    /// <param name="client">Whether only stations and gates are tested</param>
    private void CheckCollision( Level level, bool client )
    {
      CircularCollision[] objects = new CircularCollision[0];
      {
        var list = new System.Collections.Generic.List<CircularCollision>();
        foreach ( DrawableObject o in level.FindObjectByType( typeof( DrawableObject ) ) )
        {
          if ( o.CollisionComponent != null )
            list.Add( o.CollisionComponent );
        }

        objects = list.ToArray();
      }

      // All collision components refresh before any pair is tested, so every test sees positions
      // from this frame.
      Parallel.For( 0, objects.Length, ( i ) =>
      {
        objects[i].ForceUpdate();
      } );

      // Each disabled object is skipped as the outer object but can still be hit as the inner one;
      // each pair is tested from both sides, and both objects refresh when they collide. A test
      // moves and touches both objects, so the pairs are tested one at a time.
      for ( int i = 0; i < objects.Length; i++ )
      {
        if ( objects[i].Enabled && ( !client || objects[i].Owner is OrbitalObjects.Interactable ) )
        {
          for ( int j = 0; j < objects.Length; j++ )
          {
            if ( i != j )
            {
              if ( objects[i].IsColliding( objects[j] ) )
              {
                objects[i].ForceUpdate();
                objects[j].ForceUpdate();
              }
            }
          }
        }
      }
    }
  }
}
