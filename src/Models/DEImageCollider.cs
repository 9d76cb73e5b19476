/*
 * A named collider entry for an image: a tag plus x and y values and an x and y offset, all set
 * together by the constructor.
 */
namespace Models {
    public struct DEImageCollider {
        public string tag;
        public float x;
        public float y;
        public float offsetX;
        public float offsetY;

        public DEImageCollider(string tag, float x, float y, float offsetX, float offsetY) {
            this.tag = tag;
            this.x = x;
            this.y = y;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }
    }
}
