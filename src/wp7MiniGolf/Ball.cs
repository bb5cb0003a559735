/*
 * Simulates a golf ball sprite on a tile map. Each Update adds acceleration to velocity and
 * applies friction, then marches probe points ahead along the velocity to find wall edges and
 * diagonal corners among the map's static elements. It reflects the velocity off those walls and
 * moves the ball only if the new position stays in open space. Positions are kept in a 100-entry
 * ring buffer, so a ball that ends up inside a wall is stopped and put back at the newest recorded
 * position that still passes the space test. Per-element impact times plus the last hit element
 * and tile are shared state that suppresses repeated bounces off the same wall, and GolfTileMap
 * must be assigned before Update runs because the collision and space tests read tile sizes and
 * elements from it.
 */
using System;
using System.Collections.Generic;
using GameFramework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using wp7MiniGolf.Map;

namespace wp7MiniGolf
{
    /// <summary>
    /// Position is treated throughout as the ball centre in map pixels, and velocity and
    /// acceleration are in pixels per Update call, since PositionX and PositionY grow by the
    /// velocity once per frame.
    /// </summary>
    public class Ball : SpriteObject
    {
        /// <summary>
        /// One accepted hit found by GetCollisionElements. Element is the edge or corner code after
        /// bit combinations are reduced, GridPosition is the tile column and row where it was
        /// found, and PerfectBouncing records whether the raw value was EDGE_ALL.
        /// </summary>
        private class ElementColition
        {
            public short Element;
            public Point GridPosition;
            public bool PerfectBouncing;
        }

        /// <summary>
        /// Highest speed, in pixels per frame, at which a ball over a hole drops in; a faster ball
        /// rolls over it.
        /// </summary>
        private const double MAX_HOLE_VEL = 5;
        /// <summary>
        /// Speed lost per frame along the direction of travel. BOUNCE_FRICTION is added on the
        /// frame after a bounce, so that frame costs 0.345.
        /// </summary>
        private const float FRICTION = 0.045f;
        private const float BOUNCE_FRICTION = 0.3f;

        /// <summary>
        /// Wall value in the TileMap.Tiles grid. The EDGE and CORNER codes below are values from
        /// the Objects grid and GetStaticElementAt, so TILE_WALL and EDGE_TOP can share the value 1
        /// without clashing.
        /// </summary>
        private const short TILE_WALL = 1;
        /// <summary>
        /// Edge codes are single bits. A tile value made of several bits, up to EDGE_ALL, is an
        /// additive wall that GetCloserAtomicElement reduces to one side.
        /// </summary>
        private const short EDGE_TOP = 1;
        private const short EDGE_LEFT = 2;
        private const short EDGE_BOTTOM = 4;
        private const short EDGE_RIGHT = 8;
        private const short EDGE_ALL = 15;
        /// <summary>
        /// Corner codes are matched as exact values, not as bit masks. Each names a tile whose half
        /// on one side of a diagonal is solid, as the triangles built in CornerCollision show.
        /// </summary>
        private const short CORNER_TOP_LEFT = 128;
        private const short CORNER_TOP_RIGHT = 129;
        private const short CORNER_BOTTOM_RIGHT = 384;
        private const short CORNER_BOTTOM_LEFT = 385;

        // to smooth
        private Vector2[] histVel = new Vector2[100];
        /// <summary>
        /// Ring buffer of recent positions, written only on frames where the ball moved. histIndex
        /// is the next slot to write, so the newest entry sits just before it.
        /// </summary>
        private Vector2[] histPoints = new Vector2[100];
        /// <summary>
        /// Last impact time for each of the eight atomic elements, indexed through GetDateTimeCrash
        /// and SetDateTimeCrash.
        /// </summary>
        private DateTime[] _lastImpactTime = new DateTime[8];
        private int histIndex;
        /// <summary>
        /// Set when a collision is accepted and consumed by ApplyFriction. Because ApplyFriction
        /// runs before collision detection, the extra friction lands on the following frame.
        /// </summary>
        private bool _flagBounce;

        /// <summary>
        /// Last accepted element, read by IsCollisionPosible. Its start value, short.MinValue, is
        /// the same value GetCollisionElements treats as an empty tile.
        /// </summary>
        private short _lastCollisionElement = short.MinValue;
        /// <summary>
        /// Updated for every hit that passes ExistCollision, whether accepted or not, while
        /// _lastCollisionElement changes only on accepted hits.
        /// </summary>
        private Point _lastPointCollElement = new Point (-1,-1);
        private event BallInHoleDelegate _ballInHole;

        /// <summary>
        /// Subscribers run from Update on each frame in which IsBallInTheHole returns true.
        /// </summary>
        public event BallInHoleDelegate BallInHole
        {
            add { _ballInHole += value; }
            remove { _ballInHole -= value; }
        }

        private GolfMap _golfTileMap;
        public GolfMap GolfTileMap 
        {
            get { return _golfTileMap; }
            // _radiusWall becomes half the tile height, and the ball radius copies it only while
            // RadiusBall is still zero, so a radius set before the map is kept. For example,
            // 32-pixel tiles give 16 for both.
            set
            {
                _golfTileMap = value;
                _radiusWall = GolfTileMap.TileMap.TileHeight / 2;
                if (_radiusBall == 0)
                {
                    _radiusBall = _radiusWall;
                }
            }
        }
        public float AccelerationX { get; set; }
        public float AccelerationY { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }

        private float _radiusBall;
        /// <summary>
        /// Used for hole detection, contact distances and the axis perimeter points in
        /// IsInRightSpace; it stays zero until set or until GolfTileMap is first assigned.
        /// </summary>
        public float RadiusBall
        {
            get { return _radiusBall; }
            set { _radiusBall = value; }
        }

        /// <summary>
        /// Half a tile height. It sets the offset of the diagonal probe points in
        /// GetCollisionElements and GetLastRightBallPosition and the square sizes in
        /// CornerCollision.
        /// </summary>
        private float _radiusWall;

        /// <summary>
        /// Built from and split into the separate component properties. Vector2 is a struct, so
        /// changing a field of the returned vector does not change the ball.
        /// </summary>
        public Vector2 Acceleration
        {
            get { return new Vector2(AccelerationX, AccelerationY); }
            set
            {
                AccelerationX = value.X;
                AccelerationY = value.Y;
            }
        }
        public Vector2 Velocity
        {
            get { return new Vector2(VelocityX, VelocityY); }
            set
            {
                VelocityX = value.X;
                VelocityY = value.Y;
            }
        }

        /// <summary>
        /// Position at the end of the last Update, compared against the new one to decide whether
        /// to record history.
        /// </summary>
        private Vector2 OldPosition { get; set; }


        public Ball(GameHost game, Texture2D texture)
            : base(game, Vector2.Zero, texture)
        {
            // Puts the sprite's drawing origin at texture pixel (16,16), so the drawn ball lines
            // up with Position, which the collision code treats as the centre.
            Origin = new Vector2(16f, 16f);
            AutoHitTestMode = AutoHitTestModes.AABB;
            Scale = new Vector2(1f, 1f);
            SpriteColor = Color.White;

            // Clears the history ring and sets every impact time far in the past, so the first hit
            // on each element passes the 66 ms test in GetCollisionElements.
            ResetHistoy();
        }

        /// <summary>
        /// Maps each atomic element to its own slot of _lastImpactTime, and this slot table must
        /// match SetDateTimeCrash. The value 3 and any unlisted value return the current time, so
        /// their elapsed time is about zero and only IsCollisionPosible can admit them.
        /// </summary>
        private DateTime GetDateTimeCrash(short element)
        {            
            DateTime toRet = DateTime.Now;
            switch (element)
            {
                case EDGE_TOP:
                    toRet = _lastImpactTime[4];
                    break;
                case EDGE_LEFT:
                    toRet = _lastImpactTime[2];
                    break;
                case 3:
                    break;
                case EDGE_BOTTOM:
                    toRet = _lastImpactTime[0];
                    break;
                case EDGE_RIGHT:
                    toRet = _lastImpactTime[6];
                    break;
                case CORNER_TOP_LEFT:
                    toRet = _lastImpactTime[7];
                    break;
                case CORNER_TOP_RIGHT:
                    toRet = _lastImpactTime[1];
                    break;
                case CORNER_BOTTOM_RIGHT:
                    toRet = _lastImpactTime[3];
                    break;
                case CORNER_BOTTOM_LEFT:
                    toRet = _lastImpactTime[5];
                    break;
            }
            return toRet;
        }

        /// <summary>
        /// Stamps the current time into the slot that GetDateTimeCrash reads for the same element;
        /// 3 and unlisted values are not recorded.
        /// </summary>
        private void SetDateTimeCrash(short element)
        {
            switch (element)
            {
                case EDGE_TOP:
                    _lastImpactTime[4] = DateTime.Now;
                    break;
                case EDGE_LEFT:
                    _lastImpactTime[2] = DateTime.Now;
                    break;
                case 3:
                    break;
                case EDGE_BOTTOM:
                    _lastImpactTime[0] = DateTime.Now;
                    break;
                case EDGE_RIGHT:
                    _lastImpactTime[6] = DateTime.Now;
                    break;
                case CORNER_TOP_LEFT:
                    _lastImpactTime[7] = DateTime.Now;
                    break;
                case CORNER_TOP_RIGHT:
                    _lastImpactTime[1] = DateTime.Now;
                    break;
                case CORNER_BOTTOM_RIGHT:
                    _lastImpactTime[3] = DateTime.Now;
                    break;
                case CORNER_BOTTOM_LEFT:
                    _lastImpactTime[5] = DateTime.Now;
                    break;
            }
        }

        /// <summary>
        /// Marches each of five probe points (the centre and four diagonal offsets of _radiusWall)
        /// forward in fixed steps along the velocity until it leaves the map or meets a static
        /// element. It tests that element with ExistCollision and accepts at most one entry per
        /// element code. It also updates the bounce flag, the bounce sound, _lastCollisionElement,
        /// _lastPointCollElement and the impact times, so calling it twice in one frame gives
        /// different results.
        /// </summary>
        private List<ElementColition> GetCollisionElements()
        {
            List<ElementColition> toRet = new List<ElementColition>();

            Point[] permimeterBallPoints = new Point[] 
            { 
                new Point((int)PositionX, (int)PositionY),
                new Point((int)(PositionX - _radiusWall), (int)(PositionY - _radiusWall)),
                new Point((int)(PositionX + _radiusWall), (int)(PositionY + _radiusWall)),
                new Point((int)(PositionX + _radiusWall), (int)(PositionY - _radiusWall)),
                new Point((int)(PositionX - _radiusWall), (int)(PositionY + _radiusWall))
            };

            Vector2 vel = new Vector2(Velocity.X, Velocity.Y);
            // Normalized only when both components are nonzero. A purely horizontal or vertical
            // velocity keeps its length, so with velocity (5,0) each step below is 10 pixels
            // rather than 2.
            if (vel.X != 0 && vel.Y != 0)
            {
                vel.Normalize();
            }

            // For a diagonal velocity (3,4), the unit vector (0.6,0.8) gives steps of (1.2,1.6)
            // pixels.
            double step = 2;

            float xi = (float)(vel.X * step);
            float yi = (float)(vel.Y * step);

            foreach (Point pBall in permimeterBallPoints)
            {
                bool flag = false;

                float xl = pBall.X + xi;
                float yl = pBall.Y + yi;  
                
                // Stops at the map's pixel bounds or once flag is set, so each probe point reports
                // only the first qualifying element on its path.
                while (xl >= 0 && xl < GolfTileMap.TileMap.ColumsWidth * GolfTileMap.TileMap.TileWidth &&
                  yl >= 0 && yl < GolfTileMap.TileMap.RowsHeight * GolfTileMap.TileMap.TileHeight &&
                  !flag)
                {
                    Point point = GolfTileMap.TileMap.PixelsIntoColRow(new Vector2(xl, yl));
                    short tileElem = GolfTileMap.GetStaticElementAt(point.X, point.Y);

                    // Vector from the ball centre to the centre of the tile under the probe, used
                    // to measure how head-on the approach is.
                    Vector2 pCenter = new Vector2((point.X + 0.5f) * GolfTileMap.TileMap.TileWidth, (point.Y + 0.5f) * GolfTileMap.TileMap.TileHeight);
                    Vector2 bv = new Vector2(pCenter.X - PositionX, pCenter.Y - PositionY);
                 

                    double ag = Math2.AngleOfVectors(Velocity, bv);
                    // A NaN angle is treated as zero, which lets a corner pass the test below.
                    if (double.IsNaN(ag)) {
                        ag = 0;                    
                    }


                    // Empty tiles hold short.MinValue. Any edge stops the march, while a corner
                    // counts only when the angle from Math2.AngleOfVectors, less 0.1, is under a
                    // right angle.
                    if (tileElem != short.MinValue && (!IsaCorner(tileElem) || (ag-0.1) < MathHelper.PiOver2)) //No se choca muy de frente con corners
                    {
                        // The march stops here even when ExistCollision below rejects the hit.
                        flag = true;
                        if (!SearchElement(toRet, tileElem) && ExistCollision(point, tileElem,_radiusWall))
                        {                            
                            short elementoOriginal = tileElem;

                            // Bit combinations are resolved to the single side nearest the ball
                            // before timing and reporting, so impact slots and the returned list
                            // see one side rather than the combined value.
                            if (IsAdditiveCollision(tileElem))
                            {
                                tileElem = GetCloserAtomicElement(tileElem, point);
                            } 

                            TimeSpan elapsedCollision = DateTime.Now - GetDateTimeCrash(tileElem);

                            // A hit is accepted when IsCollisionPosible allows it, or otherwise
                            // once more than 66 ms have passed since this element was last
                            // stamped. For example, EDGE_TOP found again 40 ms after its previous
                            // stamp is dropped, while at 70 ms it is kept.
                            if (IsCollisionPosible(tileElem, point, _lastCollisionElement, _lastPointCollElement) || elapsedCollision.TotalMilliseconds > 66)
                            {
                                toRet.Add(new ElementColition()
                                {
                                    Element = tileElem,
                                    GridPosition = point,
                                    PerfectBouncing = elementoOriginal == EDGE_ALL
                                });
                                _lastCollisionElement = tileElem;
                                _flagBounce = true;
                                // The sound plays only for a moving ball; a stopped ball still
                                // adds hits and sets the bounce flag.
                                if (VelocityX != 0 || VelocityY != 0)
                                {
                                    Speaker.GetInstance().Play("bounce");
                                }
                            }

                            _lastPointCollElement = point;

                            // Stamped even for rejected hits, so a ball found against the same
                            // wall again within 66 ms keeps restarting the window and is not
                            // bounced again.
                            SetDateTimeCrash(tileElem);
                        }
                    }
                    // With zero velocity the step is zero, so only the starting tile is tested
                    // instead of looping without end.
                    if (xi == 0 && yi == 0)
                    {
                        break;
                    }
                    xl = xl + xi;
                    yl = yl + yi;
                }
            }
            return toRet;
        }

        /// <summary>
        /// Returns false, marking the hit as a repeat, when colElement equals the last accepted
        /// element, or when an edge and a corner form one of the listed pairs on tiles directly
        /// above, below or beside each other, in either order. For example, EDGE_RIGHT at tile
        /// (5,4) right after CORNER_BOTTOM_LEFT at (5,3) returns false, because 4 - 1 equals 3 and
        /// the columns match.
        /// </summary>
        private bool IsCollisionPosible(short colElement, Point colElPos, short lastColElement, Point lastElPo)
        {
            if (_lastCollisionElement == colElement ||
                (colElement == EDGE_RIGHT && lastColElement == CORNER_BOTTOM_LEFT && colElPos.Y - 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == CORNER_BOTTOM_LEFT && lastColElement == EDGE_RIGHT && colElPos.Y + 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == EDGE_RIGHT && lastColElement == CORNER_TOP_LEFT && colElPos.Y + 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == CORNER_TOP_LEFT && lastColElement == EDGE_RIGHT && colElPos.Y - 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||

                (colElement == EDGE_LEFT && lastColElement == CORNER_BOTTOM_RIGHT && colElPos.Y - 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == CORNER_BOTTOM_RIGHT && lastColElement == EDGE_LEFT && colElPos.Y + 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == EDGE_LEFT && lastColElement == CORNER_TOP_RIGHT && colElPos.Y + 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||
                (colElement == CORNER_TOP_RIGHT && lastColElement == EDGE_LEFT && colElPos.Y - 1 == lastElPo.Y && colElPos.X == lastElPo.X) ||

                (colElement == EDGE_TOP && lastColElement == CORNER_BOTTOM_RIGHT && colElPos.Y == lastElPo.Y && colElPos.X - 1 == lastElPo.X) ||
                (colElement == CORNER_BOTTOM_RIGHT && lastColElement == EDGE_TOP && colElPos.Y == lastElPo.Y && colElPos.X + 1 == lastElPo.X) ||
                (colElement == EDGE_TOP && lastColElement == CORNER_BOTTOM_LEFT && colElPos.Y == lastElPo.Y && colElPos.X + 1 == lastElPo.X) ||
                (colElement == CORNER_BOTTOM_LEFT && lastColElement == EDGE_TOP && colElPos.Y == lastElPo.Y && colElPos.X - 1 == lastElPo.X) ||

                (colElement == EDGE_BOTTOM && lastColElement == CORNER_TOP_LEFT && colElPos.Y == lastElPo.Y && colElPos.X + 1 == lastElPo.X) ||
                (colElement == CORNER_TOP_LEFT && lastColElement == EDGE_BOTTOM && colElPos.Y == lastElPo.Y && colElPos.X - 1 == lastElPo.X) ||
                (colElement == EDGE_BOTTOM && lastColElement == CORNER_TOP_RIGHT && colElPos.Y == lastElPo.Y && colElPos.X - 1 == lastElPo.X) ||
                (colElement == CORNER_TOP_RIGHT && lastColElement == EDGE_BOTTOM && colElPos.Y == lastElPo.Y && colElPos.X + 1 == lastElPo.X)
               )
            {
                return false;
            }
            return true;
        }

        private bool IsaCorner(int element)
        {
            return (element == CORNER_TOP_LEFT) || (element == CORNER_BOTTOM_RIGHT) || (element == CORNER_TOP_RIGHT) || (element == CORNER_BOTTOM_LEFT);
        }

        /// <summary>
        /// Linear scan that compares codes only, not tile positions, so a second tile with the same
        /// code is ignored within one frame.
        /// </summary>
        private bool SearchElement(List<ElementColition> list, short element)
        {
            foreach (ElementColition elem in list)
            {
                if (elem.Element == element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for any value up to EDGE_ALL that is not one of the four single-bit edges, such as
        /// 3 (top and left), 12 or 15. Corner codes are above 15 and return false.
        /// </summary>
        private bool IsAdditiveCollision(short element)
        {
            return (element != EDGE_TOP && element != EDGE_LEFT && element != EDGE_BOTTOM && element != EDGE_RIGHT && element <= EDGE_ALL);
        }

        private float GetVelAngle()
        {
            return (float)(Math.Atan2(VelocityY, VelocityX));
        }

        /// <summary>
        /// For each edge bit set in element, scores the distance from the ball centre to the
        /// midpoint of that side of tile p, plus a direction penalty of up to 8 (extraWeight 4
        /// times 1 plus or minus a component of the unit velocity). It returns the lowest-scoring
        /// side. Ties go to the side tested first (top, then left, bottom, right), because later
        /// sides need a strictly lower score, and with no edge bits it returns 0.
        /// </summary>
        private short GetCloserAtomicElement(short element, Point p)
        {            
            double minNormalDist = double.MaxValue;
            short res = 0;
            double tmp;
            int extraWeight = 4;
            Vector2 wallCenter = new Vector2((p.X + 0.5f) * GolfTileMap.TileMap.TileWidth, (p.Y + 0.5f) * GolfTileMap.TileMap.TileHeight);
            Vector2 vDir = Velocity;
            vDir.Normalize();

            if ((element & EDGE_TOP) != 0)
            {
                minNormalDist = PointsDistance(Position, new Vector2(wallCenter.X, wallCenter.Y - GolfTileMap.TileMap.TileHeight/2));
                // With 32-pixel tiles, tile (2,3) and the ball at (80,80) moving straight down
                // with direction (0,1), the top midpoint (80,96) scores 16 + 4*(1-1) = 16. The
                // bottom midpoint (80,128) would score 48 + 4*(1+1) = 56, so EDGE_TOP wins.
                minNormalDist += ((-vDir.Y+1) * extraWeight);    
            
                res = EDGE_TOP;
            }

            if ((element & EDGE_LEFT) != 0)
            {
                tmp = PointsDistance(Position, new Vector2(wallCenter.X - GolfTileMap.TileMap.TileWidth / 2, wallCenter.Y));
                tmp += ((-vDir.X + 1) * extraWeight);
                if (tmp < minNormalDist)
                {
                    minNormalDist = tmp;
                    res = EDGE_LEFT;
                }
            }

            if ((element & EDGE_BOTTOM) != 0)
            {                
                tmp = PointsDistance(Position, new Vector2(wallCenter.X, wallCenter.Y + GolfTileMap.TileMap.TileHeight / 2));
                tmp += ((vDir.Y + 1) * extraWeight);
                if (tmp < minNormalDist)
                {
                    minNormalDist = tmp;
                    res = EDGE_BOTTOM;
                }
            }
            
            if ((element & EDGE_RIGHT) != 0)
            {
                tmp = PointsDistance(Position, new Vector2(wallCenter.X + GolfTileMap.TileMap.TileWidth/2, wallCenter.Y));
                tmp += ((vDir.X + 1) * extraWeight);
                if (tmp < minNormalDist)
                {
                    minNormalDist = tmp;
                    res = EDGE_RIGHT;
                }                
            }
            return res;
        }

        private double PointsDistance(Vector2 p1, Vector2 p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Decides whether the ball touches the wall in tile point during this frame. Corners go to
        /// CornerCollision; any other element is treated as a circle of radiusWall at the tile
        /// centre and is hit if the ball is already within ball radius + radiusWall + 2 or reaches
        /// that distance during this frame's move. A hit on a single edge counts only while the
        /// ball moves toward that side or is still on that axis, and other values count regardless
        /// of direction.
        /// </summary>
        private bool ExistCollision(Point point, short element, float radiusWall)
        {
            float xl1 = PositionX;
            float yl1 = PositionY;
            float xl2 = (point.X + 0.5f) * GolfTileMap.TileMap.TileWidth;
            float yl2 = (point.Y + 0.5f) * GolfTileMap.TileMap.TileHeight;
            // Ball radius 16 and radiusWall 16 give a contact distance of 34 pixels between
            // centres.
            float radio = _radiusBall + radiusWall + 2;
            bool flag = false;

            if (element == CORNER_TOP_LEFT || element == CORNER_BOTTOM_RIGHT || element == CORNER_TOP_RIGHT || element == CORNER_BOTTOM_LEFT)
            {
                return CornerCollision(point, element, radiusWall, (int)xl2, (int)yl2);
            }

            float ecuacion = ((xl2 - xl1) * (xl2 - xl1)) + ((yl2 - yl1) * (yl2 - yl1));

            if (Math.Sqrt(ecuacion) <= radio)
            {
                flag = true;
            }

            if (!flag)
            {
                // The tile is static, so the t2 velocities are zero and the terms reduce to |p1 +
                // v t - p2|^2 = r^2, solved as A t^2 + B t + C = 0 with A = |v|^2, B = 2 v·(p1 -
                // p2) and C = |p1 - p2|^2 - r^2.
                float t1VelX = VelocityX;
                float t1VelY = VelocityY;
                float t2VelX = 0;
                float t2VelY = 0;

                float tSqrx = t2VelX * t2VelX - 2 * t2VelX * t1VelX + t1VelX * t1VelX;
                float tplx = 2 * (xl2 * t2VelX + xl1 * t1VelX - (xl2 * t1VelX + xl1 * t2VelX));
                float tcx = xl2 * xl2 + xl1 * xl1 - 2 * xl1 * xl2;
                float tSqry = t2VelY * t2VelY - 2 * t2VelY * t1VelY + t1VelY * t1VelY;
                float tply = 2 * (yl2 * t2VelY + yl1 * t1VelY - (yl2 * t1VelY + yl1 * t2VelY));
                float tcy = yl2 * yl2 + yl1 * yl1 - 2 * yl1 * yl2;
                float r = radio * radio;

                float A = tSqrx + tSqry;
                float B = tplx + tply;
                float C = tcx + tcy - r;

                // A negative discriminant gives NaN, and a still ball gives A = 0 and 0/0. In both
                // cases the range checks below are false, so no swept hit is reported.
                double raiz = Math.Sqrt(B * B - 4 * A * C);

                float denominator = 2 * A;

                double t_valor_minimo = (-B + raiz) / denominator;
                double t_valor_maximo = (-B - raiz) / denominator;

                // Both roots are checked, so their order does not matter; a root in [0, 1] means
                // contact happens within this frame's step.
                if ((t_valor_minimo >= 0 && t_valor_minimo <= 1) || (t_valor_maximo >= 0 && t_valor_maximo <= 1))
                {
                    flag = true;
                }
            }

            if (flag)
            {
                switch (element)
                {
                    // The top side is met by a ball moving down the screen (Y growing), so
                    // VelocityY >= 0 is required; the other three cases mirror this.
                    case EDGE_TOP:
                        if (VelocityY >= 0)
                        {
                            return true;
                        }
                        break;
                    case EDGE_LEFT:
                        if (VelocityX >= 0)
                        {
                            return true;
                        }
                        break;
                    case EDGE_BOTTOM:
                        if (VelocityY <= 0)
                        {
                            return true;
                        }
                        break;
                    case EDGE_RIGHT:
                        if (VelocityX <= 0)
                        {
                            return true;
                        }
                        break;
                    default:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Eight sample points. Even indexes lie on the axes at RadiusBall (0 top, 2 right, 4
        /// bottom, 6 left), and odd indexes lie on the diagonals at a fixed 9 pixels (1 top-left, 3
        /// bottom-right, 5 bottom-left, 7 top-right). IsInRightSpace reads specific indexes, so
        /// this order must be kept.
        /// </summary>
        private Point[] GetPermimeterBallPoints()
        {
            Point[] result = new Point[8];

            result[0] = new Point((int)(PositionX), (int)(PositionY - RadiusBall));
            result[1] = new Point((int)(PositionX - 9), (int)(PositionY - 9));
            result[2] = new Point((int)(PositionX + RadiusBall), (int)(PositionY));
            result[3] = new Point((int)(PositionX + 9), (int)(PositionY + 9));
            result[4] = new Point((int)(PositionX), (int)(PositionY + RadiusBall));
            result[5] = new Point((int)(PositionX - 9), (int)(PositionY + 9));
            result[6] = new Point((int)(PositionX - RadiusBall), (int)(PositionY));
            result[7] = new Point((int)(PositionX + 9), (int)(PositionY - 9));
            

            return result;
        }

        /// <summary>
        /// Same layout around an integer position, with RadiusBall truncated to an int.
        /// </summary>
        private Point[] GetPermimeterBallPoints(Point ballPosition)
        {
            Point[] result = new Point[8];

            result[0] = new Point(ballPosition.X, ballPosition.Y - (int)RadiusBall);
            result[1] = new Point(ballPosition.X - 9, ballPosition.Y - 9);
            result[2] = new Point(ballPosition.X + (int)RadiusBall, ballPosition.Y);
            result[3] = new Point(ballPosition.X + 9, ballPosition.Y + 9);
            result[4] = new Point(ballPosition.X, ballPosition.Y + (int)RadiusBall);
            result[5] = new Point(ballPosition.X - 9, ballPosition.Y + 9);
            result[6] = new Point(ballPosition.X - (int)RadiusBall, ballPosition.Y);
            result[7] = new Point(ballPosition.X + 9, ballPosition.Y - 9);

            return result;
        }

        /// <summary>
        /// Tests a diagonal corner tile in three stages. Any of the eight perimeter points inside
        /// the solid triangle is a hit; otherwise a staircase of five squares approximating that
        /// triangle is swept against the ball's move. Finally, the hit is kept only if the ball
        /// moves toward the solid half and the direction from the ball to the tile centre lies in
        /// that corner's arc.
        /// </summary>
        private bool CornerCollision(Point point, short element, float radiusWall, int xl2, int yl2)
        {
            int halfWallSize = (int)radiusWall / 2;
            int quarterWallSize = halfWallSize / 2;
            Rectangle[] blockParts = new Rectangle[5];
            Point[] points = GetPermimeterBallPoints();
            int wallSize = (int)radiusWall;
            bool flag = false;
            // Angle from the ball centre to the tile centre, from -π to π, with Y growing down the
            // screen.
            double ag = System.Math.Atan2(yl2 - PositionY, xl2 - PositionX);

            Math2.Triangle tr = new Math2.Triangle();
            Point p1 = new Point(point.X * GolfTileMap.TileMap.TileWidth, point.Y * GolfTileMap.TileMap.TileHeight);
            Point p2 = new Point((point.X+1) * GolfTileMap.TileMap.TileWidth, point.Y * GolfTileMap.TileMap.TileHeight);
            Point p3 = new Point((point.X+1) * GolfTileMap.TileMap.TileWidth, (point.Y+1) * GolfTileMap.TileMap.TileHeight);
            Point p4 = new Point(point.X * GolfTileMap.TileMap.TileWidth, (point.Y+1) * GolfTileMap.TileMap.TileHeight);
            switch (element)
            {
                case CORNER_TOP_LEFT:
                    // p1 to p4 are the tile's top-left, top-right, bottom-right and bottom-left
                    // pixel corners. This triangle covers the half above the diagonal from the
                    // top-right to the bottom-left corner.
                    tr = new Math2.Triangle(p1, p2, p4);
                    break; 
                case CORNER_TOP_RIGHT:
                    tr = new Math2.Triangle(p1, p2, p3);
                    break;
                case CORNER_BOTTOM_RIGHT:
                    tr = new Math2.Triangle(p4, p2, p3);
                    break;
                case CORNER_BOTTOM_LEFT:
                    tr = new Math2.Triangle(p1, p3, p4);
                    break;
            }

            foreach (Point item in points)
            {
                if (Math2.IsPointInTriangle(item, tr))
                {
                    flag = true;
                }
            }

            if (!flag)
            {
                if (element == CORNER_TOP_LEFT || element == CORNER_BOTTOM_RIGHT)
                {
                    // With 32-pixel tiles radiusWall is 16, so the squares are 16, 8 and 4 pixels
                    // wide. The staircase is the top-left quadrant, then 8-pixel squares right of
                    // it and below it, then 4-pixel squares beyond those, stepping along the
                    // diagonal. CORNER_BOTTOM_RIGHT shifts each square by its own size toward the
                    // bottom-right to mirror the staircase.
                    blockParts[0] = new Rectangle(point.X * GolfTileMap.TileMap.TileWidth, point.Y * GolfTileMap.TileMap.TileHeight, wallSize, wallSize);
                    blockParts[1] = new Rectangle(xl2, point.Y * GolfTileMap.TileMap.TileHeight, halfWallSize, halfWallSize);
                    blockParts[2] = new Rectangle(point.X * GolfTileMap.TileMap.TileWidth, yl2, halfWallSize, halfWallSize);
                    blockParts[3] = new Rectangle(xl2 + halfWallSize, point.Y * GolfTileMap.TileMap.TileHeight, quarterWallSize, quarterWallSize);
                    blockParts[4] = new Rectangle(point.X * GolfTileMap.TileMap.TileWidth, yl2 + halfWallSize, quarterWallSize, quarterWallSize);

                    if (element == CORNER_BOTTOM_RIGHT)
                    {
                        blockParts[0].X += wallSize;
                        blockParts[0].Y += wallSize;
                        blockParts[1].X += halfWallSize;
                        blockParts[1].Y += halfWallSize;
                        blockParts[2].X += halfWallSize;
                        blockParts[2].Y += halfWallSize;
                        blockParts[3].X += quarterWallSize;
                        blockParts[3].Y += quarterWallSize;
                        blockParts[4].X += quarterWallSize;
                        blockParts[4].Y += quarterWallSize;
                    }
                    flag = ExistCollision(blockParts);
                    if (!flag)
                    {
                        return false;
                    }
                }
                else if (element == CORNER_TOP_RIGHT || element == CORNER_BOTTOM_LEFT)
                {
                    // Mirror of the layout above for the other diagonal, starting from the
                    // top-right quadrant; CORNER_BOTTOM_LEFT shifts each square down and to the
                    // left by its own size.
                    blockParts[0] = new Rectangle(xl2, point.Y * GolfTileMap.TileMap.TileHeight, wallSize, wallSize);
                    blockParts[1] = new Rectangle(xl2 - halfWallSize, point.Y * GolfTileMap.TileMap.TileHeight, halfWallSize, halfWallSize);
                    blockParts[2] = new Rectangle(xl2 + halfWallSize, yl2, halfWallSize, halfWallSize);
                    blockParts[3] = new Rectangle(xl2 - halfWallSize - quarterWallSize, point.Y * GolfTileMap.TileMap.TileHeight, quarterWallSize, quarterWallSize);
                    blockParts[4] = new Rectangle(xl2 + halfWallSize + quarterWallSize, yl2 + halfWallSize, quarterWallSize, quarterWallSize);                  

                    if (element == CORNER_BOTTOM_LEFT)
                    {
                        blockParts[0].X -= wallSize;
                        blockParts[0].Y += wallSize;
                        blockParts[1].X -= halfWallSize;
                        blockParts[1].Y += halfWallSize;
                        blockParts[2].X -= halfWallSize;
                        blockParts[2].Y += halfWallSize;
                        blockParts[3].X -= quarterWallSize;
                        blockParts[3].Y += quarterWallSize;
                        blockParts[4].X -= quarterWallSize;
                        blockParts[4].Y += quarterWallSize;
                    }
                    flag = ExistCollision(blockParts);
                    if (!flag)
                    {
                        return false;
                    }
                }                
            }

            // For CORNER_BOTTOM_RIGHT, a ball straight left of the tile centre gives an angle of
            // 0, inside the accepted arc from -π/4 to 3π/4, and counts when moving right or down.
            // CORNER_TOP_LEFT needs the opposite arc and motion up or left, and the pair below
            // does the same for the other diagonal with arcs split at π/4 and -3π/4.
            if ((element == CORNER_BOTTOM_RIGHT && ((VelocityY > 0 || VelocityX > 0) && !(ag <= -MathHelper.PiOver4 && ag >= -MathHelper.Pi) && !(ag <= MathHelper.Pi && ag >= 3 * MathHelper.PiOver4))) ||
                (element == CORNER_TOP_LEFT && ((VelocityY < 0 || VelocityX < 0) && ((ag <= -MathHelper.PiOver4 && ag >= -MathHelper.Pi) || (ag <= MathHelper.Pi && ag >= 3 * MathHelper.PiOver4)))))
            {
                return true;
            }
            else if ((element == CORNER_BOTTOM_LEFT && ((VelocityY > 0 || VelocityX < 0) && !(ag <= 0 && ag >= -3 * MathHelper.PiOver4) && !(ag >= 0f && ag <= MathHelper.PiOver4))) ||
                (element == CORNER_TOP_RIGHT && ((VelocityY < 0 || VelocityX > 0) && ((ag <= 0 && ag >= -3 * MathHelper.PiOver4) || (ag >= 0f && ag <= MathHelper.PiOver4)))))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sweeps the ball against each square treated as a circle centred on it with radius half
        /// its diagonal, with contact at ball radius plus that radius. It returns true at the first
        /// square reached within this frame's move, t in [0, 1). Only Width is used for the centre
        /// offset and radius, so an 8-pixel square gives r2 = sqrt(128)/2 ≈ 5.66. NaN roots fail
        /// the range test as in the tile version.
        /// </summary>
        private bool ExistCollision(Rectangle[] rectanlges)
        {
            float xl1 = PositionX;
            float yl1 = PositionY;
            float t1VelX = VelocityX;
            float t1VelY = VelocityY;
            float xl2;
            float yl2;
            float r2;

            float t2VelX = 0;
            float t2VelY = 0;

            foreach (Rectangle item in rectanlges)
            {
                float size = item.Width/2;
                xl2 = item.X + size;
                yl2 = item.Y + size;
                r2 = (float)Math.Sqrt(item.Width * item.Width * 2)/2;

                float tSqrx = t2VelX * t2VelX - 2 * t2VelX * t1VelX + t1VelX * t1VelX;
                float tplx = 2 * (xl2 * t2VelX + xl1 * t1VelX - (xl2 * t1VelX + xl1 * t2VelX));
                float tcx = xl2 * xl2 + xl1 * xl1 - 2 * xl1 * xl2;
                float tSqry = t2VelY * t2VelY - 2 * t2VelY * t1VelY + t1VelY * t1VelY;
                float tply = 2 * (yl2 * t2VelY + yl1 * t1VelY - (yl2 * t1VelY + yl1 * t2VelY));
                float tcy = yl2 * yl2 + yl1 * yl1 - 2 * yl1 * yl2;
                float r = (_radiusBall + r2) * (_radiusBall + r2);

                float A = tSqrx + tSqry;
                float B = tplx + tply;
                float C = tcx + tcy - r;

                double raiz = Math.Sqrt(B * B - 4 * A * C);

                float denominator = 2 * A;

                double t_valor_minimo = (-B + raiz) / denominator;
                double t_valor_maximo = (-B - raiz) / denominator;

                if ((t_valor_minimo >= 0 && t_valor_minimo < 1) || (t_valor_maximo >= 0 && t_valor_maximo < 1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every hole tile. The ball is in when its centre lies within RadiusBall of the
        /// hole tile's centre and its speed is at most MAX_HOLE_VEL. A faster ball over a hole,
        /// such as speed (4,4) ≈ 5.66, plays the "buu" sound on every frame it stays within range,
        /// and the search goes on to the remaining holes.
        /// </summary>
        private bool IsBallInTheHole()
        {
            foreach (System.Windows.Point item in GolfTileMap.Holes)
            {
                double dx = (item.X + 0.5) * GolfTileMap.TileMap.TileWidth - PositionX;
                double dy = (item.Y + 0.5) * GolfTileMap.TileMap.TileHeight - PositionY;
                double pitagoras = System.Math.Sqrt(dx * dx + dy * dy);
                if (pitagoras <= RadiusBall)
                {
                    if (System.Math.Sqrt(VelocityX * VelocityX + VelocityY * VelocityY) <= MAX_HOLE_VEL)
                    {
                        return true;
                    }
                    else
                    {
                        Speaker.GetInstance().Play("buu");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Order matters here. The hole check uses last frame's velocity, friction runs before
        /// collision detection so a bounce slows the ball on the next frame, and the position moves
        /// only after all bounces are applied. After a hole hit the rest of the frame still runs,
        /// with acceleration added to the zeroed velocity.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (IsBallInTheHole())
            {
                StopTheBall();
                OnBallInHole();
            }

            VelocityX += AccelerationX;
            VelocityY += AccelerationY;
            ApplyFriction();
            List<ElementColition> collisions = GetCollisionElements();

            int edgeCount = 0;
            int cornerCount = 0;

            // Bounces are applied in list order until a second corner, or a corner together with
            // an edge, appears; that element and every one after it are skipped. For example,
            // [EDGE_TOP, CORNER_TOP_LEFT] reverses VelocityY and ignores the corner, while
            // [EDGE_TOP, EDGE_LEFT] reverses both components.
            foreach (ElementColition elColision in collisions)
            {
                short col = elColision.Element;

                if (IsaCorner(col))
                {
                    cornerCount++;                
                }
                else
                {
                    edgeCount++;
                }
                if (cornerCount > 1 || (edgeCount > 0 && cornerCount > 0)) {
                    break; 
                }
                UpdateDirection(elColision);               
            }

            // If the step would enter a wall or leave the map, the ball stays put this frame but
            // keeps its velocity.
            if (WillBeNextPosInsideTheMap())
            {
                PositionX += VelocityX;
                PositionY += VelocityY;
            }

            // Only frames where the ball moved are recorded, so the ring holds the last 100
            // positions reached by moving, not the last 100 frames.
            if (OldPosition != Position)
            {
                histVel[histIndex] = Velocity;
                histPoints[histIndex] = Position;
                histIndex = (histIndex + 1) % histPoints.Length;
            }

            // Corner penetration is not checked here (considerCorners is false). A ball inside a
            // wall or off the map is stopped and moved back to the newest recorded position that
            // passes the stricter test in GetLastRightBallPosition.
            if (!IsInRightSpace(Position, false))
            {
                StopTheBall();
                this.Position = GetLastRightBallPosition();
            }

            OldPosition = this.Position;
            base.Update(gameTime);
        }

        /// <summary>
        /// Tests the spot one velocity step ahead, corners included, before Update commits the
        /// move.
        /// </summary>
        private bool WillBeNextPosInsideTheMap()
        {
            float xl = PositionX + VelocityX;
            float yl = PositionY + VelocityY;
            return IsInRightSpace(new Vector2(xl, yl), true);
        }

        /// <summary>
        /// Exact comparison works because ApplyFriction snaps small components to zero.
        /// </summary>
        public bool IsBallStoped()
        {
            return VelocityX == 0 && VelocityY == 0;
        }

        /// <summary>
        /// Clears the position ring and sets every impact slot to a fixed early date, so elapsed
        /// times are far above 66 ms and the first hit on any element passes. After a reset and
        /// before the ball moves, GetLastRightBallPosition can only return zero vectors.
        /// </summary>
        public void ResetHistoy()
        {
           for (int i = 0; i < histVel.Length; i++)
            {
                histVel[i] = histPoints[i] = new Vector2(0, 0); 
            }            
            histIndex = 0;
            for (int i = 0; i < _lastImpactTime.Length; i++)
            {
                _lastImpactTime[i] = new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Removes friction along the unit direction of travel, so the speed drops by about the
        /// friction amount per frame, and zeroes any component too small to keep. Without a bounce,
        /// velocity (3,4) has direction (0.6,0.8) and becomes (3 - 0.027, 4 - 0.036) = (2.973,
        /// 3.964).
        /// </summary>
        private void ApplyFriction()
        {
            float friction = FRICTION;
            if (_flagBounce)
            {
                friction += BOUNCE_FRICTION;
            }

            Vector2 dir = Velocity;
            dir.Normalize();

            //friccion en X
            float xSpeedSign = 1;
            if (VelocityX < 0) {
                xSpeedSign = -1;                
            }


            float ySpeedSign = 1;
            if (VelocityY < 0)
            {
                ySpeedSign = -1;
            }

            // Both sides are multiplied by the sign, so this compares |VelocityX| with friction
            // times |dir.X|; a component that friction would carry past zero is set to zero
            // instead.
            if ((VelocityX * xSpeedSign) > ((friction * (dir.X))*xSpeedSign))
            {
                VelocityX += ((friction * (-dir.X)));
            }
            else {
                VelocityX = 0; 
            }
            // Components below about 0.224 in size (square under 0.05) stop outright, so the ball
            // comes to rest.
            if ((VelocityX*VelocityX) < 0.05)
            {
                VelocityX = 0;
            }

            if ((VelocityY * ySpeedSign) > ((friction * (dir.Y)) * ySpeedSign))
            {
                VelocityY += ((friction * (-dir.Y)));
            }
            else {
                VelocityY = 0; 
            }
            if ((VelocityY * VelocityY) < 0.05)
            {
                VelocityY = 0;
            }

            // Cleared here so the bounce surcharge applies to one frame only.
            _flagBounce = false;
        }

        private void StopTheBall()
        {
            VelocityX = VelocityY = 0;
        }

        /// <summary>
        /// Returns false when any of the eight perimeter points of position lies in a TILE_WALL
        /// tile, or reaches more than 4 pixels into the solid side of an edge object in the Objects
        /// grid. With considerCorners it also rejects a ball whose extreme points reach more than 4
        /// pixels past the middle of a corner tile under its centre. Any exception, such as an
        /// index outside the tile arrays, is treated as being out of space.
        /// </summary>
        private bool IsInRightSpace(Vector2 position, bool considerCorners)
        {
            try
            {
                short tileElem = 0;
                short objectElem = 0;
                Point p = new Point(-1, -1);
                Point[] blockParts = GetPermimeterBallPoints(new Point((int)position.X, (int)position.Y));

                foreach (Point block in blockParts)
                {
                    p = GolfTileMap.TileMap.PixelsIntoColRow(new Vector2(block.X, block.Y));
                    tileElem = GolfTileMap.TileMap.Tiles[p.X, p.Y];
                    objectElem = GolfTileMap.TileMap.Objects[p.X, p.Y];

                    switch (objectElem)
                    {
                        // With 32-pixel tiles and the edge object in column 3 (pixels 96 to 128),
                        // a right point at X = 101 gives 97 >= 96 and fails, while X = 99 gives 95
                        // and passes. The top case reads the top-left diagonal point (index 1)
                        // rather than the top axis point.
                        case EDGE_LEFT:
                            if (blockParts[2].X - 4 >= p.X * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break;
                        case EDGE_RIGHT:
                            if (blockParts[6].X + 4 <= (p.X + 1) * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break;
                        case EDGE_TOP:
                            if (blockParts[1].Y - 4 >= p.Y * GolfTileMap.TileMap.TileHeight)
                            {
                                return false;
                            }
                            break;
                        case EDGE_BOTTOM:
                            if (blockParts[4].Y + 4 <= (p.Y + 1) * GolfTileMap.TileMap.TileHeight)
                            {
                                return false;
                            }
                            break;
                    }
                    if (tileElem == TILE_WALL)
                    {
                        return false;
                    }
                }

                // Corner checks look only at the tile under the centre. For example,
                // CORNER_TOP_RIGHT fails when the top point is at least 4 pixels above the tile's
                // middle row and the right point is at least 4 pixels past its middle column.
                if (considerCorners)
                {
                    p = GolfTileMap.TileMap.PixelsIntoColRow(position);    
                    objectElem = GolfTileMap.TileMap.Objects[p.X, p.Y];
                    switch(objectElem)
                    {
                        case CORNER_TOP_RIGHT:
                            if (blockParts[0].Y + 4 <= (p.Y + 0.5) * GolfTileMap.TileMap.TileHeight && blockParts[2].X - 4 >= (p.X + 0.5) * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break; 
                        case CORNER_TOP_LEFT:
                            if (blockParts[0].Y + 4 <= (p.Y + 0.5) * GolfTileMap.TileMap.TileHeight && blockParts[6].X + 4 <= (p.X + 0.5) * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break;
                        case CORNER_BOTTOM_RIGHT:
                            if (blockParts[4].Y - 4 >= (p.Y + 0.5) * GolfTileMap.TileMap.TileHeight && blockParts[2].X -4 >= (p.X + 0.5) * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break;
                        case CORNER_BOTTOM_LEFT:
                            if (blockParts[4].Y - 4 >= (p.Y + 0.5) * GolfTileMap.TileMap.TileHeight && blockParts[6].X + 4 <= (p.X + 0.5) * GolfTileMap.TileMap.TileWidth)
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the ring backward from the newest entry (histIndex - 1) and stops before reaching
        /// histIndex again, so 99 of the 100 entries are examined. An entry is accepted only if its
        /// centre and four diagonal points at _radiusWall all pass IsInRightSpace with corners, and
        /// if none passes it returns the entry half the buffer back. With histIndex 10 it checks 9,
        /// 8, ..., 0, 99, ..., 11 and falls back to entry 60.
        /// </summary>
        private Vector2 GetLastRightBallPosition()
        {
            int startPointsIndex = (histIndex + histPoints.Length-1) % histPoints.Length;
            while (startPointsIndex != histIndex)
            {
                Vector2 bolaP = histPoints[startPointsIndex];
                Vector2[] points = new Vector2[]{
                    new Vector2(bolaP.X, bolaP.Y),
                    new Vector2(bolaP.X - _radiusWall, bolaP.Y - _radiusWall),
                    new Vector2(bolaP.X + _radiusWall, bolaP.Y + _radiusWall),
                    new Vector2(bolaP.X + _radiusWall, bolaP.Y - _radiusWall),
                    new Vector2(bolaP.X - _radiusWall, bolaP.Y + _radiusWall)
                };

                bool isOk = true;
                foreach (Vector2 p in points)
                {
                    if (!IsInRightSpace(p, true))
                    {
                        isOk = false;
                        break;
                    }
                }
                if (isOk)
                {
                    return histPoints[startPointsIndex];
                }
                else
                {
                    // Adding Length before the modulo keeps the index non-negative when stepping
                    // back from 0 to 99.
                    startPointsIndex = (startPointsIndex + histPoints.Length - 1) % histPoints.Length;
                }
            }
            return histPoints[(histIndex + histPoints.Length - histPoints.Length / 2) % histPoints.Length];
        }

        private void SeparateBallAndWall(ElementColition elColision)
        {
            short col = elColision.Element;

            if (col == EDGE_TOP || col == EDGE_BOTTOM)
            {
                if (col == EDGE_BOTTOM)
                {
                    PositionY = ((elColision.GridPosition.Y + 1) * GolfTileMap.TileMap.TileHeight) + RadiusBall;
                }
                else
                {
                    PositionY = (elColision.GridPosition.Y * GolfTileMap.TileMap.TileHeight) - RadiusBall;
                } 

            }
            else if (col == EDGE_LEFT || col == EDGE_RIGHT)
            {
                if (col == EDGE_LEFT)
                {
                    PositionX = (elColision.GridPosition.X * GolfTileMap.TileMap.TileWidth) - RadiusBall;
                }
                else
                {
                    PositionX = ((elColision.GridPosition.X + 1) * GolfTileMap.TileMap.TileWidth) + RadiusBall;
                } 
            }
        }

        /// <summary>
        /// Reflects the velocity for one accepted element. An edge reverses the component across
        /// it, and a diagonal corner reflects across its diagonal by swapping the components,
        /// negated for the top-left/bottom-right pair. In the listed quadrant and slope cases, the
        /// result is replaced by an exact 45-degree direction whose components are each half the
        /// speed, so the speed drops to about 71 percent.
        /// </summary>
        private void UpdateDirection(ElementColition elColision)
        {
            short col = elColision.Element;

            switch (col)
            {
                case EDGE_TOP:
                case EDGE_BOTTOM:
                    VelocityY *= -1f;
                    break;
                case EDGE_LEFT:
                case EDGE_RIGHT:
                    VelocityX *= -1f;
                    break;
                case CORNER_TOP_LEFT:
                case CORNER_BOTTOM_RIGHT:
                    float tmp = VelocityX;
                    VelocityX = -VelocityY;
                    VelocityY = -tmp;
                    // For CORNER_TOP_LEFT, (3,-1) becomes (1,-3), which heads up and right but
                    // mostly up, so vel = sqrt(10)/2 ≈ 1.58 and the result is (1.58,-1.58).
                    float vel = ((float)Math.Sqrt(VelocityX * VelocityX + VelocityY * VelocityY)/2);
                    if (col == CORNER_TOP_LEFT)
                    {
                        if ((VelocityY < 0 && VelocityX > 0) && (-VelocityY > VelocityX))
                        {
                            VelocityY = -vel;
                            VelocityX = vel;
                        }
                        else if (VelocityX < 0 && VelocityY >= 0 && -VelocityX > VelocityY)
                        {
                            VelocityY = vel;
                            VelocityX = -vel;
                        }
                    }
                    else if (col == CORNER_BOTTOM_RIGHT)
                    {
                        if (VelocityY < 0 && VelocityX > 0 && -VelocityY < VelocityX)
                        {
                            VelocityX = vel;
                            VelocityY = -vel;
                        }
                        else if ((VelocityX <= 0 && VelocityY > 0) && (-VelocityX < VelocityY))
                        {
                            VelocityY = vel;
                            VelocityX = -vel;
                        }
                    }
                    break;
                case CORNER_TOP_RIGHT:
                case CORNER_BOTTOM_LEFT:
                    float tmpT = VelocityX;
                    VelocityX = VelocityY;
                    VelocityY = tmpT;
                    // For CORNER_TOP_RIGHT, (-3,-1) swaps to (-1,-3); Y is below X, so both
                    // components become -sqrt(10)/2 ≈ -1.58.
                    float velT = ((float)Math.Sqrt(VelocityX * VelocityX + VelocityY * VelocityY)/2);
                    if (col == CORNER_TOP_RIGHT)
                    {
                        if (VelocityY < 0 && VelocityX < 0 && VelocityY < VelocityX)
                        {
                            VelocityY = VelocityX = -velT;
                        }
                        else if (VelocityY >= 0 && VelocityX > 0 && VelocityY < VelocityX)
                        {
                            VelocityX = VelocityY = velT;
                        }
                    }
                    else if (col == CORNER_BOTTOM_LEFT)
                    {
                        if (VelocityY < 0 && VelocityX < 0 && VelocityX < VelocityY)
                        {
                            VelocityX = VelocityY = -velT;
                        }
                        else if (VelocityX >= 0 && VelocityY > 0 && VelocityY > VelocityX)
                        {
                            VelocityX = VelocityY = velT;
                        }
                    }
                    break;
            }
        }

        private void OnBallInHole()
        {
            // Raises the event only when there are subscribers, since invoking a null delegate
            // would throw.
            if (_ballInHole != null)
            {
                _ballInHole();
            }
        }
    }
}
