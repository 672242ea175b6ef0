// Stand-ins for outside libraries (see README.md).
