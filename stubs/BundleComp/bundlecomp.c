/* Stand-in for the native library libbundlecomp_android that BundleComp calls (not on these machines): the same four entry
   points, unpacking a gzip-compressed tar archive (.tar.gz) into a folder and calling back once per file written.
   Built by stubs/Stubs.csproj with gcc against the zlib runtime (libz.so.1); zlib's three calls are declared here, so
   its development headers are not needed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <sys/stat.h>

typedef void *gzFile;
gzFile gzopen(const char *path, const char *mode);
int gzread(gzFile file, void *buf, unsigned len);
int gzclose(gzFile file);

/* C++ equivalent, as BundleComp declares it: typedef void (*UnpackArchiveCallback)( void* userdata, const char* filename ); */
typedef void (*UnpackArchiveCallback)(void *context, const char *filename);

typedef struct
{
	UnpackArchiveCallback callback;
} UnpackContext;

/* Answers with its argument: a call that shows the library is loaded. */
int HelloFromBundleComp(int a)
{
	return a;
}

void *bcunity_create_unpack_bundle_archive_context(UnpackArchiveCallback callback)
{
	UnpackContext *context = calloc(1, sizeof(UnpackContext));
	if (context != NULL)
		context->callback = callback;
	return context;
}

void bcunity_free(void *ptr)
{
	free(ptr);
}

/* Creates every folder of path above its last part. */
static int make_parents(char *path)
{
	for (char *slash = strchr(path + 1, '/'); slash != NULL; slash = strchr(slash + 1, '/'))
	{
		*slash = '\0';
		int failed = mkdir(path, 0755) != 0 && errno != EEXIST;
		*slash = '/';
		if (failed)
			return 0;
	}
	return 1;
}

static int read_block(gzFile in, unsigned char *block)
{
	return gzread(in, block, 512) == 512;
}

/* Unpacks the tar entries of the gzip file at input_path under output_path: regular files are written (the callback gets
   each one's path once it is complete), folders made, other entries skipped. False when the archive cannot be read to its
   end or a file cannot be written. */
int bcunity_unpack_archive(const char *input_path, const char *output_path, void *context)
{
	UnpackContext *unpack = context;
	gzFile in = gzopen(input_path, "rb");
	if (in == NULL)
		return 0;

	unsigned char block[512];
	int ok = 0;
	while (read_block(in, block))
	{
		if (block[0] == '\0')
		{
			ok = 1; /* the zero block that ends the archive */
			break;
		}

		char name[256 + 2];
		const char *prefix = (const char *)block + 345;
		if (memcmp(block + 257, "ustar", 5) == 0 && prefix[0] != '\0')
			snprintf(name, sizeof name, "%.155s/%.100s", prefix, (const char *)block);
		else
			snprintf(name, sizeof name, "%.100s", (const char *)block);
		char size_field[13];
		memcpy(size_field, block + 124, 12);
		size_field[12] = '\0';
		long long size = strtoll(size_field, NULL, 8);
		char type = (char)block[156];

		size_t path_length = strlen(output_path) + 1 + strlen(name) + 1;
		char *path = malloc(path_length);
		snprintf(path, path_length, "%s/%s", output_path, name);

		FILE *out = NULL;
		int written = 1;
		if (type == '0' || type == '\0')
		{
			out = make_parents(path) ? fopen(path, "wb") : NULL;
			written = out != NULL;
		}
		else if (type == '5')
		{
			written = make_parents(path) && (mkdir(path, 0755) == 0 || errno == EEXIST);
		}

		/* The entry's data fills whole blocks; only a regular file's is kept. */
		for (long long left = size; written && left > 0; left -= 512)
		{
			if (!read_block(in, block))
				written = 0;
			else if (out != NULL && fwrite(block, 1, left < 512 ? (size_t)left : 512, out) != (left < 512 ? (size_t)left : 512))
				written = 0;
		}
		if (out != NULL && fclose(out) != 0)
			written = 0;
		if (written && out != NULL && unpack != NULL && unpack->callback != NULL)
			unpack->callback(context, path);
		free(path);
		if (!written)
			break;
	}
	gzclose(in);
	return ok;
}
