/*
 * Shares one DESketchyEvent observer; the Instance getter builds it on the first read with an
 * explicit null check and returns that same object afterward.
 */
namespace Event {
    public class DESketchyObserver : IDEObserver<DESketchyEvent> {
        public static DESketchyObserver Instance {
            get {
                if (instance == null) {
                    instance = new DESketchyObserver();
                }

                return instance;
            }
        }

        static DESketchyObserver instance;
    }
}
