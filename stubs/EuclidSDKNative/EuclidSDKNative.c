/*
 * A stand-in for the native core library EuclidSDKNative, not the real core. It reads a plain-text
 * model format of its own, version 1 only: one record a line, fields split by blanks, lines (and the
 * rest of a line) from # on skipped:
 *
 *   euclid 1
 *   canvas WIDTH HEIGHT SCALE CENTER_X CENTER_Y OFFSET_X OFFSET_Y OFFSET_Z
 *   root JOINT_NAME AXIS ROTATION
 *   texture NAME
 *   param NAME DEFAULT MIN MAX
 *   point NAME PARENT TYPE COLLIDER X Y Z TARGET     (TARGET a joint name or -)
 *   mesh ID TEXTURE BLEND ORDER DEPTH THRESHOLD
 *   v X Y Z U V        and the records below belong to the last mesh
 *   tri A B C
 *   sub VERTICES TRIANGLES OPACITY                   (none: one submesh of all, opacity 1)
 *   mask MESH_ID OVERLAP
 *
 * The points are both the body's physics points and the model's bones. It exports the entries that
 * src/SDKUnity/Native/NativeInterface.cs calls, with the C signatures of its comments. It deforms and
 * simulates nothing: the vertex buffers hold the file's vertices, and the posture and physics entries
 * keep what they are given.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { float x, y; } ecdVector2_t;
typedef struct { float x, y, z; } ecdVector3_t;
typedef struct { float w, x, y, z; } ecdQuaternion_t;
typedef struct { float width, height; } ecdSize_t;
typedef struct { float x, y, width, height; } ecdRect_t;
typedef struct { float dephault, minimum, maximum; } ecdParameterInfo_t;
typedef struct {
	ecdVector3_t initialPosition, updatedPosition, projectedInitialPosition, projectedUpdatedPosition;
} ecddJointInfo_t;

enum { POINT_CONTROL = 1 };

typedef struct { char *name; ecdParameterInfo_t info; } Parameter;
typedef struct { char *name, *target; int parent, type; bool collider; ecdVector3_t position; } Point;
typedef struct { unsigned int vertices, triangles; float opacity; } Submesh;
typedef struct {
	char *id;
	int texture, blend, order;
	bool depth;
	float threshold;
	int vertexCount, triangleCount, submeshCount, maskCount;
	ecdVector3_t *positions;
	ecdVector2_t *uvs;
	uint16_t *indices;
	Submesh *submeshes;
	char **maskIds;
	uint8_t *overlaps;
} Mesh;

typedef struct {
	int version;
	ecdSize_t size;
	float scale;
	ecdVector2_t center;
	ecdVector3_t offset;
	char *rootJoint;
	int rootAxis;
	float rootRotation;
	int textureCount, parameterCount, pointCount, meshCount;
	char **textures;
	Parameter *parameters;
	Point *points;
	Mesh *meshes;
	bool meshCombining;
} Body;

/* A model owns its parameter values and its vertex, UV, index and overlap buffers. */
typedef struct {
	const Body *body;
	float *values;
	ecdVector3_t **positions;
	ecdVector2_t **uvs;
	uint16_t **indices;
	uint8_t **overlaps;
	ecdVector3_t *bonePositions;
	bool *boneSet;
	ecdQuaternion_t *overrides;
	bool *overridden;
	ecdVector3_t cameraPosition, rootTranslate, rootScale;
	ecdQuaternion_t cameraRotation, rootRotation;
	bool perspective;
	int mappingMethod;
	float mappingUpper, mappingLower, elapsedTime;
} Model;

static int64_t clockTime;

/* ---- parsing ---- */

static void *append(void *array, int *count, size_t size) {
	char *grown = realloc(array, (size_t)(*count + 1) * size);
	memset(grown + (size_t)*count * size, 0, size);
	++*count;
	return grown;
}

static float number(const char *text, bool *ok) {
	char *end;
	float value = strtof(text, &end);
	if (end == text || *end) { *ok = false; }
	return value;
}

static int integer(const char *text, bool *ok) {
	char *end;
	long value = strtol(text, &end, 10);
	if (end == text || *end) { *ok = false; }
	return (int)value;
}

static bool flag(const char *text, bool *ok) {
	int value = integer(text, ok);
	if (value != 0 && value != 1) { *ok = false; }
	return value == 1;
}

static char *copy(const char *text) {
	char *result = malloc(strlen(text) + 1);
	return strcpy(result, text);
}

static void releaseBody(Body *body) {
	if (!body) { return; }
	for (int i = 0; i < body->textureCount; i++) { free(body->textures[i]); }
	for (int i = 0; i < body->parameterCount; i++) { free(body->parameters[i].name); }
	for (int i = 0; i < body->pointCount; i++) { free(body->points[i].name); free(body->points[i].target); }
	for (int i = 0; i < body->meshCount; i++) {
		Mesh *mesh = &body->meshes[i];
		for (int m = 0; m < mesh->maskCount; m++) { free(mesh->maskIds[m]); }
		free(mesh->id); free(mesh->positions); free(mesh->uvs); free(mesh->indices);
		free(mesh->submeshes); free(mesh->maskIds); free(mesh->overlaps);
	}
	free(body->rootJoint); free(body->textures); free(body->parameters); free(body->points); free(body->meshes);
	free(body);
}

static const struct { const char *name; int fields; } records[] = {
	{ "euclid", 1 }, { "canvas", 8 }, { "root", 3 }, { "texture", 1 }, { "param", 4 }, { "point", 8 },
	{ "mesh", 6 }, { "v", 5 }, { "tri", 3 }, { "sub", 3 }, { "mask", 2 },
};
enum { EUCLID, CANVAS, ROOT, TEXTURE, PARAM, POINT, MESH, VERTEX, TRIANGLE, SUBMESH, MASK, RECORDS };

static int findMesh(const Body *body, const char *id) {
	for (int i = 0; i < body->meshCount; i++) {
		if (strcmp(body->meshes[i].id, id) == 0) { return i; }
	}
	return -1;
}

/* Checks what a record can't check alone, and gives a mesh without sub records its one submesh. */
static bool complete(Body *body) {
	if (body->version != 1) { return false; }
	for (int i = 0; i < body->pointCount; i++) {
		if (body->points[i].parent < -1 || body->points[i].parent >= body->pointCount) { return false; }
	}
	for (int i = 0; i < body->meshCount; i++) {
		Mesh *mesh = &body->meshes[i];
		if (mesh->texture < -1 || mesh->texture >= body->textureCount) { return false; }
		for (int t = 0; t < mesh->triangleCount * 3; t++) {
			if (mesh->indices[t] >= mesh->vertexCount) { return false; }
		}
		for (int m = 0; m < mesh->maskCount; m++) {
			if (findMesh(body, mesh->maskIds[m]) < 0) { return false; }
		}
		if (mesh->submeshCount == 0) {
			mesh->submeshes = append(mesh->submeshes, &mesh->submeshCount, sizeof(Submesh));
			mesh->submeshes[0] = (Submesh){ (unsigned int)mesh->vertexCount, (unsigned int)mesh->triangleCount, 1 };
		}
		unsigned int vertices = 0, triangles = 0;
		for (int s = 0; s < mesh->submeshCount; s++) {
			vertices += mesh->submeshes[s].vertices;
			triangles += mesh->submeshes[s].triangles;
		}
		if (vertices != (unsigned int)mesh->vertexCount || triangles != (unsigned int)mesh->triangleCount) { return false; }
	}
	return true;
}

static bool parseRecord(Body *body, int record, char **field) {
	bool ok = true;
	Mesh *mesh = body->meshCount ? &body->meshes[body->meshCount - 1] : NULL;
	if ((record == EUCLID) != (body->version == 0)) { return false; }
	if (record >= VERTEX && !mesh) { return false; }
	switch (record) {
	case EUCLID:
		body->version = integer(field[1], &ok);
		return ok && body->version == 1;
	case CANVAS:
		body->size = (ecdSize_t){ number(field[1], &ok), number(field[2], &ok) };
		body->scale = number(field[3], &ok);
		body->center = (ecdVector2_t){ number(field[4], &ok), number(field[5], &ok) };
		body->offset = (ecdVector3_t){ number(field[6], &ok), number(field[7], &ok), number(field[8], &ok) };
		return ok;
	case ROOT:
		free(body->rootJoint);
		body->rootJoint = copy(field[1]);
		body->rootAxis = integer(field[2], &ok);
		body->rootRotation = number(field[3], &ok);
		return ok;
	case TEXTURE:
		body->textures = append(body->textures, &body->textureCount, sizeof(char *));
		body->textures[body->textureCount - 1] = copy(field[1]);
		return ok;
	case PARAM: {
		body->parameters = append(body->parameters, &body->parameterCount, sizeof(Parameter));
		Parameter *parameter = &body->parameters[body->parameterCount - 1];
		parameter->name = copy(field[1]);
		parameter->info = (ecdParameterInfo_t){ number(field[2], &ok), number(field[3], &ok), number(field[4], &ok) };
		return ok && parameter->info.minimum <= parameter->info.maximum;
	}
	case POINT: {
		body->points = append(body->points, &body->pointCount, sizeof(Point));
		Point *point = &body->points[body->pointCount - 1];
		point->name = copy(field[1]);
		point->parent = integer(field[2], &ok);
		point->type = integer(field[3], &ok);
		point->collider = flag(field[4], &ok);
		point->position = (ecdVector3_t){ number(field[5], &ok), number(field[6], &ok), number(field[7], &ok) };
		point->target = copy(strcmp(field[8], "-") == 0 ? "" : field[8]);
		return ok;
	}
	case MESH:
		if (findMesh(body, field[1]) >= 0) { return false; }
		body->meshes = append(body->meshes, &body->meshCount, sizeof(Mesh));
		mesh = &body->meshes[body->meshCount - 1];
		mesh->id = copy(field[1]);
		mesh->texture = integer(field[2], &ok);
		mesh->blend = integer(field[3], &ok);
		mesh->order = integer(field[4], &ok);
		mesh->depth = flag(field[5], &ok);
		mesh->threshold = number(field[6], &ok);
		return ok;
	case VERTEX:
		mesh->uvs = realloc(mesh->uvs, (size_t)(mesh->vertexCount + 1) * sizeof(ecdVector2_t));
		mesh->uvs[mesh->vertexCount] = (ecdVector2_t){ number(field[4], &ok), number(field[5], &ok) };
		mesh->positions = append(mesh->positions, &mesh->vertexCount, sizeof(ecdVector3_t));
		mesh->positions[mesh->vertexCount - 1] = (ecdVector3_t){ number(field[1], &ok), number(field[2], &ok), number(field[3], &ok) };
		return ok;
	case TRIANGLE:
		mesh->indices = realloc(mesh->indices, (size_t)(mesh->triangleCount + 1) * 3 * sizeof(uint16_t));
		for (int k = 0; k < 3; k++) {
			int index = integer(field[1 + k], &ok);
			if (index < 0 || index > UINT16_MAX) { ok = false; }
			mesh->indices[mesh->triangleCount * 3 + k] = (uint16_t)index;
		}
		mesh->triangleCount++;
		return ok;
	case SUBMESH:
		mesh->submeshes = append(mesh->submeshes, &mesh->submeshCount, sizeof(Submesh));
		mesh->submeshes[mesh->submeshCount - 1] = (Submesh){
			(unsigned int)integer(field[1], &ok), (unsigned int)integer(field[2], &ok), number(field[3], &ok) };
		return ok;
	case MASK:
		mesh->overlaps = realloc(mesh->overlaps, (size_t)(mesh->maskCount + 1));
		mesh->overlaps[mesh->maskCount] = flag(field[2], &ok);
		mesh->maskIds = append(mesh->maskIds, &mesh->maskCount, sizeof(char *));
		mesh->maskIds[mesh->maskCount - 1] = copy(field[1]);
		return ok;
	}
	return false;
}

/* The body of a supported file, or NULL. */
static Body *parse(const void *buffer, int length) {
	if (!buffer || length < 0) { return NULL; }
	char *text = malloc((size_t)length + 1);
	memcpy(text, buffer, (size_t)length);
	text[length] = 0;
	Body *body = calloc(1, sizeof(Body));
	bool ok = true;
	char *lines = NULL;
	for (char *line = strtok_r(text, "\n", &lines); ok && line; line = strtok_r(NULL, "\n", &lines)) {
		char *field[10], *fields = NULL;
		int count = 0;
		for (char *f = strtok_r(line, " \t\r", &fields); f && f[0] != '#'; f = strtok_r(NULL, " \t\r", &fields)) {
			if (count == 10) { ok = false; break; }
			field[count++] = f;
		}
		if (!ok || count == 0) { continue; }
		int record = 0;
		while (record < RECORDS && strcmp(records[record].name, field[0]) != 0) { record++; }
		ok = record < RECORDS && count == records[record].fields + 1 && parseRecord(body, record, field);
	}
	free(text);
	if (!ok || !complete(body)) {
		releaseBody(body);
		return NULL;
	}
	return body;
}

/* ---- body ---- */

bool ecdSupportedFormatVersion(const void *pBuf, int bufLen) {
	Body *body = parse(pBuf, bufLen);
	bool supported = body != NULL;
	releaseBody(body);
	return supported;
}

void *ecdCreateBody(const void *pBuf, int bufLen) { return parse(pBuf, bufLen); }
void ecdReleaseBody(Body *body) { releaseBody(body); }
int ecdGetFormatVersion(const Body *body) { return body->version; }
void ecddForceMeshCombining(Body *body) { body->meshCombining = true; }

static int nameLength(const char *name) { return (int)strlen(name); }
static void getName(const char *name, char *buffer) { strcpy(buffer, name); }

int ecdGetTextureCountStatic(const Body *body) { return body->textureCount; }
int ecdGetTextureNameLengthStatic(const Body *body, int index) { return nameLength(body->textures[index]); }
void ecdGetTextureNameStatic(const Body *body, int index, char *textureName) { getName(body->textures[index], textureName); }
int ecdGetCanvasRootJointNameLengthStatic(const Body *body) { return body->rootJoint ? nameLength(body->rootJoint) : 0; }
void ecdGetCanvasRootJointNameStatic(const Body *body, char *jointName) { getName(body->rootJoint ? body->rootJoint : "", jointName); }
int ecdGetRootJointAxisTypeStatic(const Body *body) { return body->rootAxis; }
float ecdGetRootJointRotationStatic(const Body *body) { return body->rootRotation; }
ecdVector3_t ecdGetCanvasOffsetStatic(const Body *body) { return body->offset; }
ecdSize_t ecdGetCanvasSizeStatic(const Body *body) { return body->size; }
float ecdGetCanvasScaleStatic(const Body *body) { return body->scale; }
ecdVector2_t ecdGetCanvasCenterStatic(const Body *body) { return body->center; }

int ecdGetParameterNumStatic(const Body *body) { return body->parameterCount; }
int ecdGetParameterNameLengthStatic(const Body *body, int index) { return nameLength(body->parameters[index].name); }
void ecdGetParameterNameStatic(const Body *body, int index, char *name) { getName(body->parameters[index].name, name); }
ecdParameterInfo_t ecdGetParameterInfoStatic(const Body *body, int index) { return body->parameters[index].info; }

unsigned int ecdGetPhysicsPointCountStatic(const Body *body) { return (unsigned int)body->pointCount; }
int ecdGetPhysicsPointNameLengthStatic(const Body *body, int index) { return nameLength(body->points[index].name); }
void ecdGetPhysicsPointNameStatic(const Body *body, int index, char *name) { getName(body->points[index].name, name); }
int ecdGetPhysicsPointParentIndexStatic(const Body *body, int index) { return body->points[index].parent; }
int ecdGetPhysicsPointTypeStatic(const Body *body, int index) { return body->points[index].type; }
bool ecdGetPhysicsPointIsColliderStatic(const Body *body, int index) { return body->points[index].collider; }
ecdVector3_t ecdGetPhysicsPointInitialPositionStatic(const Body *body, int index) { return body->points[index].position; }

/* ---- model ---- */

static void releaseBuffers(Model *model) {
	const Body *body = model->body;
	for (int i = 0; body && i < body->meshCount; i++) {
		free(model->positions[i]); free(model->uvs[i]); free(model->indices[i]); free(model->overlaps[i]);
	}
	free(model->values); free(model->positions); free(model->uvs); free(model->indices); free(model->overlaps);
	free(model->bonePositions); free(model->boneSet); free(model->overrides); free(model->overridden);
}

static void *duplicate(const void *source, size_t size) {
	void *result = malloc(size ? size : 1);
	return size ? memcpy(result, source, size) : result;
}

void *ecdCreateEuclidModel(void) { return calloc(1, sizeof(Model)); }

void ecdRelease(Model *model) {
	releaseBuffers(model);
	free(model);
}

void ecdSetBody(Model *model, const Body *body) {
	releaseBuffers(model);
	model->body = body;
	int meshes = body->meshCount, points = body->pointCount;
	model->values = calloc((size_t)body->parameterCount + 1, sizeof(float));
	model->positions = calloc((size_t)meshes + 1, sizeof(ecdVector3_t *));
	model->uvs = calloc((size_t)meshes + 1, sizeof(ecdVector2_t *));
	model->indices = calloc((size_t)meshes + 1, sizeof(uint16_t *));
	model->overlaps = calloc((size_t)meshes + 1, sizeof(uint8_t *));
	for (int i = 0; i < meshes; i++) {
		const Mesh *mesh = &body->meshes[i];
		model->positions[i] = duplicate(mesh->positions, (size_t)mesh->vertexCount * sizeof(ecdVector3_t));
		model->uvs[i] = duplicate(mesh->uvs, (size_t)mesh->vertexCount * sizeof(ecdVector2_t));
		model->indices[i] = duplicate(mesh->indices, (size_t)mesh->triangleCount * 3 * sizeof(uint16_t));
		model->overlaps[i] = duplicate(mesh->overlaps, (size_t)mesh->maskCount);
	}
	model->bonePositions = calloc((size_t)points + 1, sizeof(ecdVector3_t));
	model->boneSet = calloc((size_t)points + 1, sizeof(bool));
	model->overrides = calloc((size_t)points + 1, sizeof(ecdQuaternion_t));
	model->overridden = calloc((size_t)points + 1, sizeof(bool));
}

/* Every parameter takes its default. */
void ecdInitContext(Model *model) {
	for (int i = 0; i < model->body->parameterCount; i++) { model->values[i] = model->body->parameters[i].info.dephault; }
}

/* Nothing is deformed: the vertex and UV buffers keep the file's vertices that ecdSetBody copied. */
bool ecdUpdate(Model *model) { return model->body != NULL; }

bool ecdDrawEachLayer(Model *model) { return model->body != NULL; }

void ecdSetDistanceMapping(Model *model, int method, float upper, float lower) {
	model->mappingMethod = method;
	model->mappingUpper = upper;
	model->mappingLower = lower;
}

void ecdSetClock(int64_t time) { clockTime = time; }

#define MESH(index) (&model->body->meshes[index])

int ecdGetArtmeshesNum(const Model *model) { return model->body->meshCount; }
int ecdGetArtmeshTextureIndex(const Model *model, int index) { return MESH(index)->texture; }
int ecdGetArtmeshIdLength(const Model *model, int index) { return nameLength(MESH(index)->id); }
void ecdGetArtmeshId(const Model *model, int index, char *meshId) { getName(MESH(index)->id, meshId); }
int ecdGetArtmeshSortingOrder(const Model *model, int index) { return MESH(index)->order; }
int ecdGetArtmeshBlendMode(const Model *model, int index) { return MESH(index)->blend; }
bool ecdHasArtmeshDepthInfo(const Model *model, int index) { return MESH(index)->depth; }
float ecdGetArtmeshClippingMaskThreshold(const Model *model, int index) { return MESH(index)->threshold; }
int ecdGetArtmeshClippingMaskNum(const Model *model, int index) { return MESH(index)->maskCount; }
int ecdGetArtmeshClippingMaskIdLength(const Model *model, int index, int maskIndex) { return nameLength(MESH(index)->maskIds[maskIndex]); }
void ecdGetArtmeshClippingMaskId(const Model *model, int index, int maskIndex, char *maskId) { getName(MESH(index)->maskIds[maskIndex], maskId); }
void *ecdGetArtmeshClippingMaskOverlaps(const Model *model, int index) { return MESH(index)->maskCount ? model->overlaps[index] : NULL; }
unsigned int ecdGetArtmeshVertexCount(const Model *model, int index) { return (unsigned int)MESH(index)->vertexCount; }
unsigned int ecdGetArtmeshTriangleCount(const Model *model, int index) { return (unsigned int)MESH(index)->triangleCount; }
const void *ecdGetArtmeshVertexBuffer(const Model *model, int index) { return model->positions[index]; }
const void *ecdGetArtmeshIndicesBuffer(const Model *model, int index) { return model->indices[index]; }
const void *ecdGetArtmeshUVsBuffer(const Model *model, int index) { return model->uvs[index]; }
unsigned int ecdGetArtmeshSubmeshCount(const Model *model, int index) { return (unsigned int)MESH(index)->submeshCount; }
float ecdGetArtmeshSubmeshOpacity(const Model *model, int index, int sindex) { return MESH(index)->submeshes[sindex].opacity; }
unsigned int ecdGetArtmeshSubmeshVertexCount(const Model *model, int index, int sindex) { return MESH(index)->submeshes[sindex].vertices; }
unsigned int ecdGetArtmeshSubmeshTriangleCount(const Model *model, int index, int sindex) { return MESH(index)->submeshes[sindex].triangles; }

/* True while one of the mesh's submeshes has opacity above 0. */
bool ecdGetArtmeshNeedToDraw(const Model *model, int index) {
	for (int s = 0; s < MESH(index)->submeshCount; s++) {
		if (MESH(index)->submeshes[s].opacity > 0) { return true; }
	}
	return false;
}

/* The x, y extent of the mesh's vertices. */
ecdRect_t ecdGetArtmeshBounds(const Model *model, int index) {
	const ecdVector3_t *positions = model->positions[index];
	int count = MESH(index)->vertexCount;
	if (count == 0) { return (ecdRect_t){ 0, 0, 0, 0 }; }
	float minX = positions[0].x, minY = positions[0].y, maxX = minX, maxY = minY;
	for (int i = 1; i < count; i++) {
		if (positions[i].x < minX) { minX = positions[i].x; }
		if (positions[i].x > maxX) { maxX = positions[i].x; }
		if (positions[i].y < minY) { minY = positions[i].y; }
		if (positions[i].y > maxY) { maxY = positions[i].y; }
	}
	return (ecdRect_t){ minX, minY, maxX - minX, maxY - minY };
}

static int findParameter(const Model *model, const char *name) {
	for (int i = 0; i < model->body->parameterCount; i++) {
		if (strcmp(model->body->parameters[i].name, name) == 0) { return i; }
	}
	return -1;
}

int ecdGetParameterNum(const Model *model) { return model->body->parameterCount; }

/* 0 for an unknown name. */
float ecdGetParameterValue(const Model *model, const char *name) {
	int index = findParameter(model, name);
	return index < 0 ? 0 : model->values[index];
}

/* A known name takes the value clamped to its range; an unknown one changes nothing. */
bool ecdSetParameterValue(Model *model, const char *name, float value) {
	int index = findParameter(model, name);
	if (index < 0) { return false; }
	const ecdParameterInfo_t *info = &model->body->parameters[index].info;
	model->values[index] = value < info->minimum ? info->minimum : value > info->maximum ? info->maximum : value;
	return true;
}

void ecdSetCameraState(Model *model, ecdVector3_t position, ecdQuaternion_t rotation, bool perseEnabled) {
	model->cameraPosition = position;
	model->cameraRotation = rotation;
	model->perspective = perseEnabled;
}

void ecdSetRootJointPosture(Model *model, ecdVector3_t translate, ecdQuaternion_t rotation, ecdVector3_t scale) {
	model->rootTranslate = translate;
	model->rootRotation = rotation;
	model->rootScale = scale;
}

#define POINT(index) (&model->body->points[index])

int ecdGetBonesNum(const Model *model) { return model->body->pointCount; }
int ecdGetBoneNameLength(const Model *model, int boneIndex) { return nameLength(POINT(boneIndex)->name); }
void ecdGetBoneName(const Model *model, int boneIndex, char *boneName) { getName(POINT(boneIndex)->name, boneName); }
int ecdGetBoneTargetJointNameLength(const Model *model, int boneIndex) { return nameLength(POINT(boneIndex)->target); }
void ecdGetBoneTargetJointName(const Model *model, int boneIndex, char *jointName) { getName(POINT(boneIndex)->target, jointName); }
int ecdGetBonePointType(const Model *model, int boneIndex) { return POINT(boneIndex)->type; }

void ecdSetAnimationBoneTransform(Model *model, int boneIndex, ecdVector3_t position, ecdQuaternion_t rotation) {
	(void)rotation;
	model->bonePositions[boneIndex] = position;
	model->boneSet[boneIndex] = true;
}

void ecdOverridePhysicsPointRotation(Model *model, int boneIndex, ecdQuaternion_t rotation) {
	model->overrides[boneIndex] = rotation;
	model->overridden[boneIndex] = true;
}

void ecdSetPhysicsElapsedTime(Model *model, float elapsedTime) { model->elapsedTime = elapsedTime; }

/* Drops the overrides and the elapsed time. */
void ecdResetPhysicsState(Model *model) {
	memset(model->overridden, 0, (size_t)model->body->pointCount * sizeof(bool));
	model->elapsedTime = 0;
}

/* Every bone starts at its initial position. */
void ecdInitializeInformation3D(Model *model) {
	memset(model->boneSet, 0, (size_t)model->body->pointCount * sizeof(bool));
	ecdResetPhysicsState(model);
}

/* No physics is simulated: ecddGetJointPosition works the positions out from what was given. */
void ecdUpdateInformation3D(Model *model) { (void)model; }

static ecdVector3_t cross(ecdVector3_t a, ecdVector3_t b) {
	return (ecdVector3_t){ a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x };
}

static ecdVector3_t rotate(ecdQuaternion_t q, ecdVector3_t v) {
	ecdVector3_t u = { q.x, q.y, q.z }, t = cross(u, v);
	t = (ecdVector3_t){ 2 * t.x, 2 * t.y, 2 * t.z };
	ecdVector3_t c = cross(u, t);
	return (ecdVector3_t){ v.x + q.w * t.x + c.x, v.y + q.w * t.y + c.y, v.z + q.w * t.z + c.z };
}

/* The updated position: a control bone's last set position, else the initial one turned by the
 * point's override, else the initial one. */
ecddJointInfo_t ecddGetJointPosition(const Model *model, int boneIndex) {
	const Point *point = POINT(boneIndex);
	ecddJointInfo_t info = { point->position, point->position, { 0, 0, 0 }, { 0, 0, 0 } };
	if (point->type == POINT_CONTROL && model->boneSet[boneIndex]) {
		info.updatedPosition = model->bonePositions[boneIndex];
	} else if (model->overridden[boneIndex]) {
		info.updatedPosition = rotate(model->overrides[boneIndex], point->position);
	}
	return info;
}
