// Stand-in for the built-in mod assembly EndlessHints: it holds no mod, so the mod controller loads it and finds none.
