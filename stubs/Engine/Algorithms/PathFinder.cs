// Stand-in for the Algorithms path-finding library the game was built with (PathFinderFast): a
// real A* over the byte grid MapManager builds. Only the members src/ calls are here.
//
// Conventions, chosen from the callers:
// - The grid is indexed grid[p.X, p.Y]: MapManager fills grid[orthY, orthX] and asks for
//   FindPath(new Point(start.Y, start.X), ...). A node's x is its first index, y its second,
//   matching MapManager's one-node path (item.x = start.Y; item.y = start.X) and
//   ComUnit's ConvertOrthToIsoCoord(item.x, item.y) with y flipped as 128 - y.
// - A cell of 0 is blocked; 1 and up is walkable with that step cost (MapManager writes 0 for a
//   wall, 1 otherwise; cells outside the map stay 0).
// - Eight directions; a diagonal step is taken only when both cells beside it are walkable, so a
//   path never squeezes past a wall's corner.
// - The path runs from the end back to the start, both included (MapManager reverses it "so the
//   list runs from start to end"; ComUnit reads path[1] as the first step and Count as the
//   distance). No path gives null.

using System;
using System.Collections.Generic;

namespace Algorithms
{
    public struct Point : IEquatable<Point>
    {
        public int x;
        public int y;

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public bool Equals(Point other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point && Equals((Point)obj);
        }

        public override int GetHashCode()
        {
            return x * 397 ^ y;
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point a, Point b)
        {
            return !a.Equals(b);
        }
    }

    public struct PathFinderNode
    {
        public int x;
        public int y;
    }

    public class PathFinderFast
    {
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;

        private static readonly int[,] Steps =
        {
            { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 }, { 1, 1 }, { 1, -1 }, { -1, 1 }, { -1, -1 }
        };

        private readonly byte[,] grid;
        private readonly int width;   // first index
        private readonly int height;  // second index
        private readonly int[] cost;
        private readonly int[] parent;
        private readonly int[] visit; // search number that last touched the cell
        private readonly bool[] closed;
        private readonly PriorityQueue<int, long> open = new PriorityQueue<int, long>();
        private int search;

        public PathFinderFast(byte[,] grid)
        {
            this.grid = grid;
            width = grid.GetLength(0);
            height = grid.GetLength(1);
            cost = new int[width * height];
            parent = new int[width * height];
            visit = new int[width * height];
            closed = new bool[width * height];
        }

        public List<PathFinderNode> FindPath(Point start, Point end)
        {
            if (!Inside(start.x, start.y) || !Inside(end.x, end.y) || grid[end.x, end.y] == 0)
                return null;

            search++;
            int startIndex = start.x * height + start.y;
            int endIndex = end.x * height + end.y;
            open.Clear();
            Touch(startIndex, 0, -1);
            open.Enqueue(startIndex, 0);

            while (open.Count > 0)
            {
                int index = open.Dequeue();
                if (closed[index]) continue;
                closed[index] = true;
                if (index == endIndex) return BuildPath(endIndex);

                int cx = index / height;
                int cy = index % height;
                for (int i = 0; i < 8; i++)
                {
                    int nx = cx + Steps[i, 0];
                    int ny = cy + Steps[i, 1];
                    if (!Inside(nx, ny) || grid[nx, ny] == 0) continue;
                    bool diagonal = i >= 4;
                    if (diagonal && (grid[nx, cy] == 0 || grid[cx, ny] == 0)) continue;

                    int next = nx * height + ny;
                    int newCost = cost[index] + (diagonal ? DiagonalCost : StraightCost) * grid[nx, ny];
                    if (visit[next] == search && (closed[next] || cost[next] <= newCost)) continue;
                    Touch(next, newCost, index);
                    // Ties on f go to the node nearer the end.
                    long h = Heuristic(nx, ny, end);
                    open.Enqueue(next, (newCost + h) * 100000L + h);
                }
            }
            return null;
        }

        private bool Inside(int px, int py)
        {
            return px >= 0 && px < width && py >= 0 && py < height;
        }

        private void Touch(int index, int newCost, int from)
        {
            visit[index] = search;
            closed[index] = false;
            cost[index] = newCost;
            parent[index] = from;
        }

        // Octile distance: exact on an open grid of cost 1, so the path found is a shortest one.
        private static long Heuristic(int px, int py, Point end)
        {
            int dx = Math.Abs(px - end.x);
            int dy = Math.Abs(py - end.y);
            return StraightCost * Math.Max(dx, dy) + (DiagonalCost - StraightCost) * Math.Min(dx, dy);
        }

        private List<PathFinderNode> BuildPath(int endIndex)
        {
            var path = new List<PathFinderNode>();
            for (int index = endIndex; index != -1; index = parent[index])
            {
                path.Add(new PathFinderNode { x = index / height, y = index % height });
            }
            return path;
        }
    }
}
