namespace BTree {
    // Decorators remap a status by its value (statusMap[(int)status]), and index 2 stands for failure.
    public enum Status {
        Running,
        Success,
        Failure,
        Error
    }
}
