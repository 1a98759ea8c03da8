public enum WorldMode { Day, Night }
