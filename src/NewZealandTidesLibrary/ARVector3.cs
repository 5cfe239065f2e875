/*
 * Holds a mutable three-dimensional vector as public float fields x, y and z.
 */
using System.Security;

namespace NewZealandTidesLibrary
{
    public class ARVector3 {

        public float x, y, z;

        public ARVector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

    }
}
