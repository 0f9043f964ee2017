using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceSalvagerBeta.Components;
using SpaceSalvagerBeta.Components.Services;
using SpaceSalvagerBeta.Managers;
using SpaceSalvagerBeta.Objects.GameObjects;
using SpaceSalvagerBeta.Utilities;
using SpaceSalvagerBeta.Objects.RenderObjects;

namespace SpaceSalvagerBeta.Objects.CollisionObjects
{
    /// <summary>
    /// This class represents a convex polygon object.
    /// </summary>
    #region Revision Log
    /*
     * 4/30/2013: Greatly expanded functionality
     */
    #endregion
    public class PolygonCollision : CircularCollision
    {
        /// <summary>
        /// A precalculated value useful to calculating angular momentum
        /// </summary>
        private const float InverseOfThree = 1.0f / 3.0f;

        #region Static Polygon Store

        /// <summary>
        /// A <see cref="Dictionary{TKey,TValue}"/> of pre-computed polygons cached according to the identifier of their source texture
        /// </summary>
        private static Dictionary<string, Vector2[]> mPolygonStore;

        /// <summary>
        /// Thread locking for the polygon store
        /// </summary>
        private static ThreadLock mPolygonStoreLock;
        #endregion

        /// <summary>
        /// The untransformed vertices of this <see cref="PolygonCollision"/> object
        /// </summary>
        private Vector2[] mOriginalVertices;

        /// <summary>
        /// The transformed vertices of this <see cref="PolygonCollision"/> object
        /// </summary>
        private Vector2[] mTransformedVertices;

        /// <summary>
        /// The transformation matrix for this <see cref="PolygonCollision"/> object
        /// </summary>
        private Matrix mTransformationMatrix;
        /// <summary>
        /// Handle returned when the model calculation is queued; the shape stays disabled until
        /// that queued work has run.
        /// </summary>
        private ManualResetEventSlim mThreadWait;

        /// <summary>
        /// Initialises the static polygon store
        /// </summary>
        /// <param name="game">The target <see cref="SalvagerGame"/></param>
        public static void InitialisePolygonStore(SalvagerGame game)
        {
            // Only the first call creates the cache, and later calls keep it. This must run before
            // any texture is traced, because the store wrappers use the dictionary and its lock
            // directly.
            if (mPolygonStore == null)
            {
                mPolygonStore = new Dictionary<string, Vector2[]>();
                mPolygonStoreLock = new ThreadLock();
                mPolygonStoreLock.Initialise(mPolygonStore);
            }
        }

        /// <summary>
        /// Tracing reads texture data and may draw to a render target, so it is queued on the UI
        /// thread. Until that work runs, the shape has no vertices and Enabled stays false.
        /// </summary>
        public PolygonCollision(DrawableObject owner) : base(owner)
        {
            mTransformedVertices = new Vector2[0];
            // An empty vertex set gives a CircularRadius of zero. This also requires
            // Owner.RenderComponent to exist already, since SetVertices reads its Scale.
            SetVertices(mTransformedVertices);
            Enabled = false;

            mThreadWait = Owner.ComponentOwner.Game.SalvagerServices.QueueUIThread(Owner.ComponentOwner, delegate
            {
                CalculateCollisionModel();
                
                // Enabled is only set once the traced vertices are in place.
                Enabled = true;
            });
        }

        /// <summary>
        /// Calculates the polygon collision model from the target <see cref="Owner"/>
        /// </summary>
        protected virtual void CalculateCollisionModel()
        {
            // The owner's render component must be a Sprite; any other type makes the as-cast null
            // and the next line throws.
            Sprite sprite = Owner.RenderComponent as Sprite;

            var vertices = Texture2DToPolygon(sprite.Texture, sprite.Source);

            //Set the vertices to the spites texture bounds for convenience
            try
            {
                // Both vertex arrays are replaced while the lock is held, so their lengths match
                // whenever it is released.
                Lock();

                SetVertices(vertices);

                //Initialise the transformed vertices array because we can and it's more performant after we've already calculated
                //the model the first time
                mTransformedVertices = new Vector2[mOriginalVertices.Length];

            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Checks for a collision against the target <see cref="CircularCollision"/>
        /// </summary>
        /// <param name="other">The target <see cref="CircularCollision"/></param>
        /// <param name="position">A reference to a <see cref="Vector2"/> object which will hold the Cartesian coordinates of the position of a collision after the method returns</param>
        /// <param name="normal">A reference to a <see cref="Vector2"/> object which will hold the surface normal of the surface being collided with after the method returns</param>
        /// <returns>Will return true if a collision occurs</returns>
        protected override bool CheckCollision(CircularCollision other, ref Vector2 position, ref Vector2 normal)
        {
            //Do a circle-check first for extra performance
            if (base.CheckCollision(other, ref position, ref normal))
            {
                //If the other object is a polygon
                if (other is PolygonCollision)
                {
                    // The circle test has already passed, so only the polygon pair still needs the
                    // exact test. Any other shape is accepted on the circle test alone.
                    return PolygonToPolygonCollision(this, other as PolygonCollision, ref position, ref normal);
                }

                //If the other object is just a circle the circle check is sufficient
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the world-space vertices from the local ones, using the render scale, the sum
        /// of owner and sprite rotation, and the centre.
        /// </summary>
        protected override void UnsafeForceUpdate()
        {
            base.UnsafeForceUpdate();

            //Create the transformation matrix
            mTransformationMatrix = CircularCollision.GetTransformationMatrix(Owner.RenderComponent.Scale, Owner.Rotation + Owner.RenderComponent.Rotation, Centre, Owner.RenderComponent.Centre);

            //Initialise the transformed vertices array because we can and it's more performant after we've already calculated
            //the model the first time
            mTransformedVertices = new Vector2[mOriginalVertices.Length];

            //Transform all of the vertices using the mTransformationMatrix
            for (int i = 0; i < mOriginalVertices.Length; i++)
            {
                // This fills a freshly allocated array, so a caller still holding the previous
                // array keeps a complete old set rather than a half-written one.
                mTransformedVertices[i] = Vector2.Transform(mOriginalVertices[i], mTransformationMatrix);
            }
        }

        /// <summary>
        /// Renders a wireframe of this <see cref="PolygonCollision"/> object
        /// </summary>
        /// <param name="renderer">A <see cref="SpriteBatch"/> containing an active <see cref="SpriteBatch.Begin()"/> which will be used to render a wireframe of the polygon</param>
        public override void RenderWireframe(SpriteBatch renderer)
        {
            base.RenderWireframe(renderer);

            Rectangle bounds = Rectangle.Empty;
            var texture = TextureManager.GetSpriteData("Blank", out bounds, out bounds);

            //Render each edge of the polygon
            for (int i = 0; i < mTransformedVertices.Length; i++)
            {
                // The modulo closes the outline. With 4 vertices, i = 3 joins vertex 3 back to
                // vertex 0.
                DrawManager.DrawLine(renderer, texture, Color.Purple, 1, mTransformedVertices[i], mTransformedVertices[(i+1)%mTransformedVertices.Length], bounds);
            } 
        }

        /// <summary>
        /// Calculates the angular mass of this polygon
        /// </summary>
        /// <param name="mass">The mass of this <see cref="PolygonCollision"/></param>
        /// <returns>Angular mass of this polygon, used to calculate angular momentum</returns>
        public override float CalculateAngularMass(float mass)
        {

            Vector2 centre = Vector2.Zero;
            // The fan of triangles below is built around the plain vertex average, not the area
            // centroid.
            foreach (Vector2 vertex in mTransformedVertices)
                centre += vertex;

            // With no vertices this is 0/0, and every result of this method is NaN.
            centre /= mTransformedVertices.Length;

            float angularMass = 0.0f;
            Vector2 localCentroidNumerator = Vector2.Zero;
            float localCentroidDenominator = 0.0f;
            for (int i = 0; i < mTransformedVertices.Length; i++)
            {
                Vector2 edge1 = mTransformedVertices[i] - centre;
                Vector2 edge2 = mTransformedVertices[(i + 1) % mTransformedVertices.Length] - centre;

                float localArea = Math.Abs(Tools.CrossProduct(edge1, edge2));
                // Vector2 * Vector2 multiplies per component, so X + Y below is e1·e1 + e1·e2 +
                // e2·e2. Example: e1 = (2,0), e2 = (0,2) gives cross 4, dot sum 8, and a term of 4
                // * 8 / 12 ≈ 2.67 for a triangle of area 2.
                Vector2 localSumOfEdgeDots = edge1 * edge1 + edge1 * edge2 + edge2 * edge2;
                angularMass += (1.0f / 12.0f) * localArea * (localSumOfEdgeDots.X + localSumOfEdgeDots.Y);

                float localCentroidArea = localArea * 0.5f; //Used to normalize the centroid
                localCentroidDenominator += localCentroidArea;

                //Centroid is at the average of the triangle positions multiplied by the area
                localCentroidNumerator += (edge1 + edge2) * (localCentroidArea * InverseOfThree);
            }

            // Dividing by the summed triangle area turns mass into density for the area-weighted
            // terms.
            angularMass *= mass / localCentroidDenominator;

            angularMass += mass * (Vector2.Dot(localCentroidNumerator, localCentroidNumerator) - Vector2.Dot(centre, centre));

            return angularMass;
        }

        /// <summary>
        /// Converts a <see cref="Rectangle"/> to a convex polygon (Counter-Clockwise)
        /// </summary>
        /// <param name="rectangle">The target <see cref="Rectangle"/> object</param>
        /// <returns>Returns the Rectangle as an array of vertices</returns>
        public static Vector2[] RectangleToPolygon(Rectangle rectangle)
        {
            // Top-left, bottom-left, bottom-right, top-right. With Y pointing down this runs
            // counter-clockwise on screen.
            return new Vector2[]{
                new Vector2(rectangle.Left, rectangle.Top), 
                new Vector2(rectangle.Left, rectangle.Bottom),
                new Vector2(rectangle.Right, rectangle.Bottom),
                new Vector2(rectangle.Right, rectangle.Top)
            };
        }

        /// <summary>
        /// Converts a <see cref="Texture2D"/> object to a single convex polygon
        /// </summary>
        /// <param name="texture">The target <see cref="Texture2D"/> object</param>
        /// <returns>An array of points ordered in a counter-clockwise order that represent the polygon for the target <see cref="Texture2D"/></returns>
        public static Vector2[] Texture2DToPolygon(Texture2D texture)
        {
            return Texture2DToPolygon(texture, texture.Bounds);
        }

        public static Vector2[] Texture2DToPolygon(Texture2D texture, Rectangle source)
        {
            //Make a unique identifier for this texture based on its name and its source
            string key = texture.Name + '_' + source.X + '-' + source.Y + '-' + source.Width + '-' + source.Height;

            if (GetPolygonFromStore(key) != null)
            {
                // A copy is returned so the caller cannot alter the cached array.
                Vector2[] cachedVertices = GetPolygonFromStore(key);
                Vector2[] cachedCopy = new Vector2[cachedVertices.Length];
                cachedVertices.CopyTo(cachedCopy, 0);

                return cachedCopy;
            }

            //If the texture format is a compressed format we need to convert it and trim it to the relevant source
            //as GetData will throw an exception if trying to get byte data from a compressed Texture2D
            RenderTarget2D target = null;
            if (texture.Format != SurfaceFormat.Color)
            {
                try
                {
                    // The graphics device is shared, so switching render targets happens only
                    // while holding the graphics lock.
                    SalvagerGame.GraphicsLock.Lock();

                    using (SpriteBatch renderer = new SpriteBatch(texture.GraphicsDevice))
                    {
                        // The target is exactly the size of the frame. Drawing the source
                        // rectangle at Vector2.Zero puts the frame at the target's origin.
                        target = new RenderTarget2D(texture.GraphicsDevice, source.Width, source.Height);
                        texture.GraphicsDevice.SetRenderTarget(target);
                        texture.GraphicsDevice.Clear(Color.Transparent);
                        renderer.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                        renderer.Draw(texture, Vector2.Zero, source, Color.White);
                        renderer.End();
                        // The target has to be unset from the device before its data can be read
                        // below.
                        texture.GraphicsDevice.SetRenderTarget(null);
                        
                        texture = target;
                        // From here on the frame is the whole render target, so the scan below no
                        // longer needs the original offset.
                        source = new Rectangle(0, 0, texture.Width, texture.Height);
                    }
                }
                finally
                {
                    SalvagerGame.GraphicsLock.Unlock();
                }
            }

            //Assume that this rectangle represents a convex polygon
            //1) Establish the 4 extreme points along the X and Y axis
            //2) Trace clockwise from the uppermost extreme and return the set of points between the left-most and right-most extreme points along each polygon edge
            
            bool[,] data = new bool[source.Width, source.Height];
            // The whole texture is read, and rows are indexed by the full texture width. Example:
            // width 256 and a source at (64,32) start row 32 at index 32 * 256 + 64 = 8256.
            Color[] colours = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(colours);
            // The render target made for a converted frame is only needed for the read above.
            target?.Dispose();

            //Set the data of texture according to whether each pixel is transparent or not by the threshold
            for (int y = source.Top; y < source.Bottom; y++)
            {
                int counter = y * texture.Width + source.Left;
                for (int x = source.Left; x < source.Right; x++)
                {
                    // Any alpha above zero counts as solid; there is no softer threshold.
                    data[x - source.Left, y - source.Top] = colours[counter].A > 0;
                    counter++;
                }
            }

            //Left to right
            List<Vector2> vertices = new List<Vector2>();
            // Takes the leftmost solid pixel of each row, top to bottom. Fully transparent rows
            // add nothing. Coordinates are pixel indices relative to the frame's top-left.
            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    if (data[x,y])
                    {
                        vertices.Add(new Vector2(x, y));
                        break;
                    }
                }
            }

            //Right to left
            for (int y = source.Height - 1; y >= 0; y--)
            {
                // Takes the rightmost solid pixel of each row, bottom to top, so the list runs
                // down the left side and back up the right. A row with a single solid pixel adds
                // nothing here, because that pixel is already in the list.
                for (int x = source.Width - 1; x >= 0; x--)
                {
                    if (data[x, y])
                    {
                        if (!vertices.Contains(new Vector2(x, y)))
                        {
                            vertices.Add(new Vector2(x, y));
                            break;
                        }
                    }
                }
            }

            // A fully transparent frame gives an empty array, which is cached like any other. If
            // another thread stored this key first, the add is refused and the earlier polygon is
            // returned below.
            AddPolygonToStore(key, ApplyConvexOnly(ReducePolygonCount(vertices)));

            return GetPolygonFromStore(key);
        }

        /// <summary>
        /// Removes collinear points in the target <see cref="List{T}"/> of <see cref="Vector2"/> objects
        /// </summary>
        /// <param name="vertices">The target vertices</param>
        /// <returns>A simplified list of vertices</returns>
        public static Vector2[] ReducePolygonCount(List<Vector2> vertices)
        {
            return ReducePolygonCount(vertices.ToArray());
        }

        /// <summary>
        /// Removes collinear points in the target <see cref="Array"/> of <see cref="Vector2"/> objects
        /// </summary>
        /// <param name="vertices">The target vertices</param>
        /// <returns>A simplified array of vertices</returns>
        public static Vector2[] ReducePolygonCount(Vector2[] vertices)
        {
            // With two or fewer points there is no interior point to drop, so the input is
            // returned as is.
            if (vertices.Length > 2)
            {
                List<Vector2> edges = new List<Vector2>(vertices.Length);
                Vector2 prev = vertices[vertices.Length - 2];
                Vector2 curr = vertices[vertices.Length - 1];
                Vector2 next = Vector2.Zero;

                for (int i = 0; i < vertices.Length; i++)
                {
                    // The last input vertex is tested first (at i = 0), so edges[0] is normally
                    // that vertex. That makes it the real closing neighbour of the second-to-last
                    // vertex.
                    if (i == vertices.Length - 1 && edges.Count > 0)
                    {
                        //Don't create an edge at indices [vertices.Length-1, 0]
                        next = edges[0];
                    }
                    else
                    {
                        next = vertices[i];
                    }

                    Vector2 alpha = prev - curr;
                    Vector2 beta = curr - next;

                    //Division by 0 is undefined, check first
                    if (alpha.Y != 0 || beta.Y != 0)
                    {
                        // This compares X/Y slopes. Example: (0,0), (0,2), (0,5) gives 0 and 0, so
                        // the middle point is dropped. When only one Y is zero its ratio is
                        // infinite, or NaN for a zero-length step; that never equals the other
                        // ratio, so the point is kept.
                        if ((alpha.X / alpha.Y) != (beta.X / beta.Y))
                        {
                            edges.Add(curr);
                            // prev only advances on a kept point, so a run of collinear points is
                            // measured against the last point kept.
                            prev = curr;
                        }
                    }

                    curr = next;
                }

                return edges.ToArray();
            }

            return vertices;
        }

        /// <summary>
        /// Applies the solution to the convex hull problem that tries to remove any holes in a polygon
        /// </summary>
        /// <param name="vertices">An array of vertices to trim</param>
        /// <returns>An array of trimmed points</returns>
        private static Vector2[] ApplyConvexOnly(Vector2[] vertices)
        {            
            // The sweep below starts from three points, so shorter inputs are returned unchanged.
            if (vertices.Length > 2)
            {
                Vector2 smallest = new Vector2(float.MaxValue, float.MaxValue);
                //Find the point with the lowest Y-Coord (original solution)
                foreach (var vertex in vertices)
                {
                    // The pivot is the vertex with the smallest Y, and then the smallest X. With Y
                    // pointing down, that is the topmost vertex.
                    if (vertex.Y < smallest.Y || ((vertex.Y == smallest.Y) && vertex.X < smallest.X))
                    {
                        smallest = vertex;
                    }
                }

                //Perorm a bubble sort on the set of vertices according to the tangent
                bool swapped = true;

                while (swapped)
                {
                    swapped = false;

                    for (int i = 0; i < vertices.Length - 1; i++)
                    {
                        // The sort key is (pivot.X - v.X) / (v.Y - pivot.Y). Example: with pivot
                        // (5,0), (3,2) gives 1 and (7,2) gives -1. The caller's array is reordered
                        // in place.
                        float iResult = (smallest.X - vertices[i].X) / (vertices[i].Y - smallest.Y);
                        float jResult = (smallest.X - vertices[i + 1].X) / (vertices[i + 1].Y - smallest.Y);

                        // Equal keys are ordered by distance from the pivot, nearer first.
                        if (iResult > jResult || (iResult == jResult) && Vector2.DistanceSquared(vertices[i], smallest) > Vector2.DistanceSquared(vertices[i + 1], smallest))
                        {
                            //Swap
                            Vector2 swap = vertices[i];
                            vertices[i] = vertices[i + 1];
                            vertices[i + 1] = swap;
                            swapped = true;
                        }
                    }
                }

                //Create the convex polygon problem by Pushing and Popping from a stack of 3 values (The starting point and the next 2 points)
                Stack<Vector2> transformedVertices = new Stack<Vector2>(3);
                //Start with 3 points
                transformedVertices.Push(vertices[0]);
                transformedVertices.Push(vertices[1]);
                transformedVertices.Push(vertices[2]);
                //Sweep from point 3 to point N
                for (int i = 3; i < vertices.Length; i++)
                {
                    Vector2 a = Vector2.Zero;
                    float cp = -1.0f;

                    // cp starts negative so at least one point is popped. Popping continues while
                    // the turn to the new point is negative; a collinear turn (zero) keeps the
                    // point.
                    while (cp < 0)
                    {
                        a = transformedVertices.Pop();
                        Vector2 ab = a - transformedVertices.Peek();
                        Vector2 ac = vertices[i] - a;

                        cp = Tools.CrossProduct(ab, ac);

                    }

                    // The last popped point made a non-negative turn, so it goes back on the stack
                    // before the new point.
                    transformedVertices.Push(a);
                    transformedVertices.Push(vertices[i]);

                }

                // Stack.ToArray lists items in pop order, so the hull comes out in reverse of the
                // sweep order.
                return transformedVertices.ToArray();
            }

            return vertices;
        }

        /// <summary>
        /// Pre-loads an array of textures such that the run-time calculation for the <see cref="PolygonCollision.Texture2DToPolygon(Texture2D)"/> method
        /// is eliminated as these calculations are cached.
        /// </summary>
        public static void PreLoadTexture(SalvagerGame game, string[] textures)
        {
            foreach (var texture in textures)
            {
                Rectangle source, frame;
                Texture2D texture2D = TextureManager.GetSpriteData(texture, out source, out frame);

                // Integer division drops any partial cell at the edge of the sheet. The cache only
                // helps when these rectangles match the later requests exactly, since the key
                // holds both position and size.
                for (int x = 0; x < source.Width / frame.Width; x++)
                {
                    for (int y = 0; y < source.Height / frame.Height; y++)
                    {
                        PolygonCollision.Texture2DToPolygon(texture2D, new Rectangle(source.X + x * frame.Width, source.Y + y * frame.Height, frame.Width, frame.Height));
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the local vertices of this <see cref="PolygonCollision"/> object. This method resets
        /// the transformed vertex cache
        /// </summary>
        /// <param name="vertices">The new array of untransformed (local) vertices</param>
        public void SetVertices(Vector2[] vertices)
        {
            // The input is copied, so the caller may reuse or change its array afterwards.
            mOriginalVertices = new Vector2[vertices.Length];
            vertices.CopyTo(mOriginalVertices, 0);

            //Recalculate the length based circle using the new set of vertices
            float maxLength = vertices.Length > 0 ? float.MinValue : 0;

            //This matrix is only used to undo the camera transformation, so translation and rotation is not required here
            Matrix transformation = Matrix.CreateScale(this.Owner.RenderComponent.Scale.Length());

            //Get the polygon centroid
            Vector2 centroid = Vector2.Zero;
            foreach (var vertex in vertices)
                centroid += vertex;
            centroid /= vertices.Length;

            //For each vertex
            for (int i = 0; i < vertices.Length; i++)
            {
                //Unscale the vertex from the camera
                Vector2 scaledVertex = Vector2.Transform(vertices[i], transformation);

                //Pythaogoras distance from the centre between the two points using squares to avoid square root calculations
                float newLength = Vector2.DistanceSquared(centroid, scaledVertex);

                //Perform a comparison, should there be a larger point found it becomes the most recently found perimeter point from the point chosen to solve Lagrange's identity
                maxLength = (newLength > maxLength) ? newLength : maxLength;
            }

            //Lastly establish the radius for the length circle, divide by 2 to account for half length radius
            CircularRadius = (float) (Math.Sqrt(maxLength) * 0.5f);
        }

        #region Static Polygon Store Wrappers
        private static bool AddPolygonToStore(string name, Vector2[] vertices)
        {
            try
            {
                mPolygonStoreLock.Lock();

                // The first polygon stored under a key wins; later adds return false and leave it
                // in place.
                if (!mPolygonStore.ContainsKey(name))
                {
                    mPolygonStore.Add(name, vertices);

                    return true;
                }

                return false;
            }
            finally
            {
                mPolygonStoreLock.Unlock();
            }
        }

        private static Vector2[] GetPolygonFromStore(string name)
        {
            try
            {
                mPolygonStoreLock.Lock();

                if (mPolygonStore.ContainsKey(name))
                {
                    // This returns the stored array itself, not a copy.
                    return mPolygonStore[name];
                }

                return null;
            }
            finally
            {
                mPolygonStoreLock.Unlock();
            }
        }
        #endregion

        /// <summary>
        /// Allows for easy looping through this <see cref="PolygonCollision"/> object
        /// </summary>
        public IEnumerable<Vector2> ForEachVertex()
        {
            //In case we are currently using this at the same time as updating, we'll grab a worker copy
            var workerCopy = new Vector2[this.mTransformedVertices.Length];
            // Iterators run lazily, so this copy is taken when enumeration starts, not when
            // ForEachVertex is called.
            this.mTransformedVertices.CopyTo(workerCopy, 0);

            foreach (var vertex in workerCopy)
            {
                yield return vertex;
            }
        }

        /// <summary>
        ///  Checks whether or not two convex polygons are colliding
        /// </summary>
        /// <param name="a">The first <see cref="PolygonCollision"/> object</param>
        /// <param name="b">The second <see cref="PolygonCollision"/> object</param>
        /// <param name="position">A reference to a <see cref="Vector2"/> object which will hold the Cartesian coordinates of the position of a collision after the method returns</param>
        /// <param name="normal">A reference to a <see cref="Vector2"/> object which will hold the surface normal of the surface being collided with after the method returns</param>
        /// <returns>True if <see cref="PolygonCollision"/> or whichever <see cref="PolygonCollision"/> is colliding; false otherwise. These algorithms are extremely fast when confirming that no collision has occured, so
        /// it is ridiculously inexpensive to discard a polygon
        /// </returns>
        /// <remarks>Based upon the Seperated Axis Theory (SAT algorithm)</remarks>
        #region Revision Log
        /*
         * 1/2/2013: Broken out of OnCollision, also now implements the SAT theroem
         */
        #endregion
        private static bool PolygonToPolygonCollision(PolygonCollision a, PolygonCollision b, ref Vector2 position, ref Vector2 normal)
        {
            return PolygonToPolygonCollision(a.mTransformedVertices, b.mTransformedVertices, ref position, ref normal);
        }

        /// <summary>
        /// Every edge normal of both polygons is tried, and the first axis with a gap ends the
        /// test. The normal returned is the unnormalised perpendicular of the edge with the least
        /// overlap. Position is left as the caller passed it.
        /// </summary>
        private static bool PolygonToPolygonCollision(Vector2[] a, Vector2[] b, ref Vector2 position, ref Vector2 normal)
        {
            //Get the set of the most-normal Vector2 in both polygon A and polygon B
            float overlap = float.MaxValue;
            Vector2[][] polygons = new Vector2[][] {
                a, b
            };

            foreach (var polygon in polygons)
            {
                for (int i = 0; i < polygon.Length; i++)
                {
                    //Normal vector to the edge
                    Vector2 edge = CircularCollision.GetEdge(polygon, i);

                    // A zero-length edge normalises to NaN; a NaN overlap fails both comparisons
                    // below and is ignored.
                    float edgeOverlap = CalculateOverlap(Vector2.Normalize(new Vector2(-edge.Y, edge.X)), a, b);
                    if (edgeOverlap < 0)
                    {
                        return false;
                    }
                    else if (edgeOverlap < overlap)
                    {
                        overlap = edgeOverlap;
                        normal = new Vector2(-edge.Y, edge.X);
                    }
                    
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates the overlap between two <see cref="Vector2"/> <see cref="Array"/> objects in the direction of an axis
        /// </summary>
        /// <param name="axis">The axis</param>
        /// <param name="a">The first array</param>
        /// <param name="b">The second array</param>
        /// <returns>Returns a float representing the overlap between both arrays in the direction of an axis, where;
        /// Zero means they are just touching
        /// Positive is a collision and the value is the overlap of both
        /// Negative means that they are not colliding and the value is the distance from the closest edges
        /// </returns>
        private static float CalculateOverlap(Vector2 axis, Vector2[] a, Vector2[] b)
        {
            Vector2 aMinMax = Vector2.Zero;
            ProjectVector2(a, axis, out aMinMax.X, out aMinMax.Y);

            Vector2 bMinMax = Vector2.Zero;
            ProjectVector2(b, axis, out bMinMax.X, out bMinMax.Y);

            //Return overlap
            if (aMinMax.X < bMinMax.X)
            {
                // Example: a on [0,5] and b on [3,8] gives 5 - 3 = 2 overlap, while b on [6,8]
                // gives 5 - 6 = -1, a gap. If a contains b, as with a on [0,10] and b on [2,3],
                // the result is 10 - 2 = 8.
                return aMinMax.Y - bMinMax.X;
            }

            return bMinMax.Y - aMinMax.X;
        }

        /// <summary>
        /// Calculates the min and max values for an array of vertices projected into an axis
        /// </summary>
        /// <param name="vertices">The array of points</param>
        /// <param name="axis">The axis to project the points into</param>
        /// <param name="min">A reference to the variable to store the min value in</param>
        /// <param name="max">A reference to the variable to store the max value in</param>
        private static void ProjectVector2(Vector2[] vertices, Vector2 axis, out float min, out float max)
        {
            // An empty array leaves min at float.MaxValue and max at float.MinValue.
            min = float.MaxValue;
            max = float.MinValue;

            for (int i = 0; i < vertices.Length; i++)
            {
                float result = Vector2.Dot(vertices[i], axis);
                if (result < min)
                {
                    min = result;
                }

                if (result > max)
                {
                    max = result;
                }
            }

        }

        /// <summary>
        /// Checks whether or not there is a collision between a <see cref="PolygonCollision"/> and a <see cref="CircularCollision"/>
        /// </summary>
        /// <param name="a">The current <see cref="PolygonCollision"/></param>
        /// <param name="b">The current <see cref="CircularCollision"/></param>
        /// <param name="position">The position of the collision</param>
        /// <param name="normal">The normal from the surface being collided with</param>
        /// <remarks>Uses the Seperated Axis Theory (SAT algorithm)</remarks>
        /// <returns>Returns true if a collision occurs between a circle and the target polygon</returns>
        private static bool PolygonToCircleCollision(PolygonCollision a, CircularCollision b, ref Vector2 position, ref Vector2 normal)
        {
            //NOTE ABOUT MY DRYNESS:
            //
            //For a cleaner algorithm, it can simply be added to the normals array in the form of normalize(this.Centre - b.Centre)
            //However since I'm using the double for loop already for determining the normals, that operation
            //would have to be performed 2 * v^3 (where v is the vertex count of each object) - and a few scalar computations within the inner loop
            //It's fine to do it the old way where sqrts are calculated less than 1.75v times to gather 1/3 of the total axises
            //of the target polygon, and thus less than 1.75v^3 times for the whole collision but the cotanent on how to correctly apply
            //Separated Axis Theory (SAT) to circles is fairly complicated and time is of the essence
            //Voilating my own rules about dry code is totally acceptable in this instance - but don't let it set a precedent!

            //Find the set of best normals for the separation axises
            Vector2 bestNormal = Vector2.Zero;

            float distanceSquared = float.MaxValue;
            // The first axis runs between the circle centre and the nearest vertex. Edge normals
            // alone can miss a separating direction near a corner.
            for (int i = 0; i < a.mTransformedVertices.Length; i++)
            {
                float newDistanceSquared = Vector2.DistanceSquared(a.mTransformedVertices[i], b.Centre);

                if (distanceSquared > newDistanceSquared)
                {
                    distanceSquared = newDistanceSquared;
                    bestNormal = a.mTransformedVertices[i];
                }
            }

            //Find the normal of surface
            bestNormal = new Vector2(bestNormal.X - b.Centre.X, bestNormal.Y - b.Centre.Y);
            bestNormal.Normalize();

            //Project Polygon A's vertices' onto the axis (The "Seperation Test")
            float minimumOfA = float.MaxValue;
            float maximumOfA = float.MinValue;

            for (int i = 0; i < a.mTransformedVertices.Length; i++)
            {
                float result = Vector2.Dot(bestNormal, a.mTransformedVertices[i]);

                if (result < minimumOfA)
                    minimumOfA = result;

                if (result > maximumOfA)
                    maximumOfA = result;
            }

            //Project the centre of B onto the axis
            float minimumOfB = Vector2.Dot(a.Centre - b.Centre, bestNormal);
            minimumOfA += minimumOfB;
            maximumOfA += minimumOfB;

            //Seperation test, project B onto the axis
            float minimumOfC = -b.CircularRadius;
            float maximumOfC = b.CircularRadius;

            if ((minimumOfA - maximumOfC) > 0 || (minimumOfC - maximumOfA) > 0)
                return false;

            //Doesn't exist in the proof of concept, but enhances accuracy
            for (int i = 0; i < a.mTransformedVertices.Length; i++)
            {
                Vector2 edgeNormal = CircularCollision.GetEdge(a.mTransformedVertices, i);
                edgeNormal = new Vector2(-edgeNormal.Y, edgeNormal.X);

                minimumOfA = float.MaxValue;
                maximumOfA = float.MinValue;

                //Project Polygon A's vertices' onto the axis (The "Seperation Test")

                for (int j = 0; j < a.mTransformedVertices.Length; j++)
                {
                    float result = Vector2.Dot(edgeNormal, a.mTransformedVertices[j]);
                    maximumOfA = (maximumOfA < result) ? result : maximumOfA;
                    minimumOfA = (minimumOfA > result) ? result : minimumOfA;
                }


                //Project the centre of B onto the axis
                minimumOfB = Vector2.Dot(a.Centre - b.Centre, edgeNormal);
                minimumOfA += minimumOfB;
                maximumOfA += minimumOfB;

                //Seperation axis theroem, project B onto the axis
                minimumOfC = -b.CircularRadius;
                maximumOfC = b.CircularRadius;

                if ((minimumOfA - maximumOfC) > 0 || (minimumOfC - maximumOfA) > 0)
                    return false;
            }

            return true;
        }
    }
}
