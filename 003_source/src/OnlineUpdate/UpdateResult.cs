namespace OnlineUpdate
{
    public enum UpdateResult
    {
        NO_UPDATES,
        NEW_INSTALLER_NEEDED,
        CANCELED,
        PACKAGE_DEFINITION_UPDATED,
        PACKAGES_UPDATED,
        NEWS_UPDATED
    }
}
