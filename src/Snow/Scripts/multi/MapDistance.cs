/*
 * Holds an id string with four float values named front, back, side and scale, all set together by
 * one constructor; the struct has no other behaviour.
 */
namespace Snow.Scripts.multi
{
    public struct MapDistance
    {
        public string id;
        public float front;
        public float back;
        public float side;
        public float scale;
        public MapDistance(string id, float front, float back, float side, float scale)
        {
            this.id = id;
            this.front = front;
            this.back = back;
            this.side = side;
            this.scale = scale;
        }
    }
}
