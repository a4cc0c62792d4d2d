namespace tk2dRuntime
{
    // Implemented by components that require recalling sprite collection data 
    // Called whenever the sprite collection data becomes invalid
    public interface ISpriteCollectionForceBuild
    {
        /// <summary>
        /// Lets callers limit ForceBuild to components that use this collection.
        /// </summary>
        bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
        void ForceBuild();
    }
}
