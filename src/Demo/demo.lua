-- The example demo, a loading-manager export: `mono bin/Stubble.exe src/Demo`.
--
-- Loads a small HoboLib scene (scene/scene.hobo), a music loop (music.wav) and a data source
-- (_datasources/demo.json) while a progress bar fills, then renders the lit scene into an HDR
-- target, tone maps and antialiases it into the window, animates it (the scene's takes, blended by
-- TakeBlendAnimator; SRTFilterAnimator on the ball; MakeHumanRigAnimator and MCPelvisAnimator on
-- the snowman), logs through the C# nodes StringGenerator and SimpleLogger once a second, saves a
-- screenshot beside Stubble.exe on F12 and ends after length_s seconds.

local GL = stubble.get_type('OpenGL.GL')
local FrameBuffer = stubble.get_type('Syvidor.Demo.HoboLib.Gpu.FrameBuffer')
local Texture2D = stubble.get_type('Syvidor.Demo.HoboLib.Gpu.Texture2D')
local FilmicToneMapper = stubble.get_type('Syvidor.Demo.HoboLib.Filters.FilmicToneMapper')
local FastApproximateAntialiasing = stubble.get_type('Syvidor.Demo.HoboLib.Filters.FastApproximateAntialiasing')
local SRTFilterAnimator = stubble.get_type('Syvidor.Demo.SRTFilterAnimator')
local TakeBlendAnimator = stubble.get_type('Syvidor.Demo.TakeBlendAnimator')
local MakeHumanRigAnimator = stubble.get_type('Syvidor.Demo.MakeHumanRigAnimator')
local MCPelvisAnimator = stubble.get_type('Syvidor.Demo.MCPelvisAnimator')
local KeyTracker = stubble.get_type('Syvidor.Demo.KeyTracker')
local ScreenCapture = stubble.get_type('Syvidor.Demo.ScreenCapture')

-- GL constants
local COLOR_BUFFER_BIT = 0x4000
local SCISSOR_TEST = 0x0C11
local FRONT, BACK = 0x0404, 0x0405
local LINEAR, LINEAR_MIPMAP_LINEAR, CLAMP_TO_EDGE = 0x2601, 0x2703, 0x812F
local TEXTURE_MAG_FILTER, TEXTURE_MIN_FILTER = 0x2800, 0x2801
local TEXTURE_WRAP_S, TEXTURE_WRAP_T = 0x2802, 0x2803
local TEXTURE_MAX_ANISOTROPY = 0x84FE
local KEY_F12 = 21 -- OpenTK.Input.Key.F12

local SCENE = 'scene/scene.hobo'

-- Read from the data source _datasources/demo.json.
local SETTINGS = { 'title', 'length_s', 'beat_s', 'rock_from_s', 'log_every_s', 'numeric', 'seed' }
local settings = {}

local scene, scene_seen
local screen, hdr_tex, hdr_fb, ldr_tex, ldr_fb, tonemap, fxaa, samplers
local takes, ball, snowman_rig, snowman_face
local generator, logger, f12
local clock, last_time, next_log = 0, 0, 0

function stubble.get_export_settings()
  -- Three resources (scene, music, data); 34 files are read in all (the scene's shaders, meshes
  -- and textures included).
  return { use_loading_manager = true, num_resources = 3, num_resource_files = 34 }
end

function stubble.load_resources()
  stubble.queue_resource(SCENE)
  stubble.queue_resource('music.wav')
  stubble.queue_resource('_datasources/demo.json')
end

-- A progress bar drawn with scissored clears.
local function draw_loading_bar(progress)
  local w, h = platform.resolution.x, platform.resolution.y
  FrameBuffer.Default.Bind()
  GL.ClearColor(0.05, 0.06, 0.08, 1)
  GL.Clear(COLOR_BUFFER_BIT)
  local bw, bh = math.floor(w * 0.6), math.max(6, math.floor(h * 0.025))
  local x, y = math.floor((w - bw) / 2), math.floor(h * 0.2)
  GL.Enable(SCISSOR_TEST)
  GL.Scissor(x - 3, y - 3, bw + 6, bh + 6)
  GL.ClearColor(0.4, 0.42, 0.5, 1)
  GL.Clear(COLOR_BUFFER_BIT)
  GL.Scissor(x, y, bw, bh)
  GL.ClearColor(0.1, 0.11, 0.14, 1)
  GL.Clear(COLOR_BUFFER_BIT)
  GL.Scissor(x, y, math.floor(bw * math.min(math.max(progress, 0), 1) + 0.5), bh)
  GL.ClearColor(0.95, 0.55, 0.2, 1)
  GL.Clear(COLOR_BUFFER_BIT)
  GL.Disable(SCISSOR_TEST)
end

-- The scene is acquired by a pre-frame action queued before it is listed, so it is ready from the
-- frame after the one that first finds it.
local function poll_scene()
  if scene then return true end
  local s = stubble.get_loader('HoboResourceLoader').GetSceneOrDefaultFrom(SCENE)
  if s ~= nil and scene_seen then scene = s end
  scene_seen = s ~= nil
  return scene ~= nil
end

local function render_target(name, w, h, float)
  local tex = Texture2D.__new(name .. ' texture')
  tex.Acquire()
  if float then tex.SetEmptyFloatRGB(w, h) else tex.SetEmptyByteRGBA(w, h) end
  local fb = FrameBuffer.__new(name .. ' framebuffer')
  fb.Acquire()
  fb.Bind()
  fb.AttachColor(0, tex)
  fb.Link()
  fb.AssertComplete()
  return tex, fb
end

local function read_settings()
  local data = stubble.get_data('demo') -- a JObject; each entry's Value is the plain value
  for _, key in ipairs(SETTINGS) do
    settings[key] = data[key].Value
  end
end

function stubble.prepare_demo_run()
  read_settings()
  print(string.format('[demo] %s: %g s', settings.title, settings.length_s))

  local w, h = platform.render_resolution.x, platform.render_resolution.y
  screen = FrameBuffer.Default
  screen.SetDimensions(platform.resolution.x, platform.resolution.y)
  hdr_tex, hdr_fb = render_target('hdr', w, h, true)
  ldr_tex, ldr_fb = render_target('ldr', w, h, false)
  tonemap = FilmicToneMapper.__new('tone mapper')
  tonemap.Acquire()
  tonemap.Exposure = 1.1
  fxaa = FastApproximateAntialiasing.__new('fxaa')
  fxaa.Acquire()

  -- HoboLib gives every texture the driver's maximum anisotropy, which Mesa's software renderer
  -- pays dearly for: the light pass reads the shadow cube map 20 times a pixel (about 4 s a frame
  -- at 1280x720). While the scene renders, sampler objects with plain filtering stand in on the
  -- units where that costs most and looks the same: 4 (the shadow map in the light pass, the
  -- default flat normal map in the geometry pass) and 5 to 7 (irradiance, prefiltered
  -- environment, BRDF table).
  local function sampler(min_filter)
    local s = GL.GenSampler()
    GL.SamplerParameteri(s, TEXTURE_MIN_FILTER, min_filter)
    GL.SamplerParameteri(s, TEXTURE_MAG_FILTER, LINEAR)
    GL.SamplerParameteri(s, TEXTURE_WRAP_S, CLAMP_TO_EDGE)
    GL.SamplerParameteri(s, TEXTURE_WRAP_T, CLAMP_TO_EDGE)
    GL.SamplerParameteri(s, TEXTURE_MAX_ANISOTROPY, 1)
    return s
  end
  local linear, trilinear = sampler(LINEAR), sampler(LINEAR_MIPMAP_LINEAR)
  samplers = { [4] = linear, [5] = linear, [6] = trilinear, [7] = linear }

  generator = stubble.create_node('Syvidor.Demo.StringGenerator')
  logger = stubble.create_node('Syvidor.Demo.SimpleLogger')
  generator.set_input('numeric', settings.numeric)
  f12 = KeyTracker.__new(KEY_F12)
end

-- Attaches the animators once the scene is acquired (its objects know their children then).
local function setup_animators()
  takes = TakeBlendAnimator.__new()
  takes.Attach(scene)
  takes.SetSmoothing(0.4)

  ball = SRTFilterAnimator.__new()
  ball.Attach(scene, scene.GetObject('ball'))
  ball.SetSmoothing(0.06)

  local snowman = scene.GetObject('snowman')
  snowman_rig = MakeHumanRigAnimator.__new()
  snowman_rig.Attach(scene, snowman, 1.0)
  snowman_face = MCPelvisAnimator.__new()
  snowman_face.ResetRandom(settings.seed) -- before Attach, so the head jitter repeats
  snowman_face.Attach(scene, platform, snowman)
end

-- Demo time from platform.time_s, which is the music's position when playing live; the music
-- loops, so its position jumps back.
local function advance_clock()
  local now = platform.time_s
  local dt = now - last_time
  if dt < 0 then dt = now end
  last_time = now
  clock = clock + dt
  return dt
end

local function loop_music()
  local audio = platform.AudioMan
  if not audio.IsStreamValid then return end
  if audio.HasReachedEndOfStream then audio.StreamPositionInSeconds = 0 end
  -- Plays on after its end, and after a reload of the scripts has loaded it anew.
  if not audio.IsPlaying and not audio.CreateStreamInDecodeOnlyMode then audio.IsPlaying = true end
end

local function animate(dt)
  local t, beat = clock, settings.beat_s
  local beat_phase = (t % beat) / beat

  if t >= settings.rock_from_s then takes.SetActiveTake(1) end
  takes.UpdateAndApply(dt, t)
  -- TakeBlendAnimator zeroes every take's weight and sets only the blended ones; take 0 plays
  -- throughout.
  local main = scene.GetTake(0)
  main.Weight = 1
  main.Time = t
  scene.Animate()

  -- The ball hops on every beat of the music.
  ball.SetPos(0, beat_phase < 0.35 and 1.0 or 0, 0)
  ball.UpdateAndApply(dt)

  snowman_rig.SetBreath(0.04 * math.sin(2 * math.pi * t / (4 * beat)))
  snowman_rig.TurnHead(0.45 * math.sin(t * 1.1), 0.1 * math.sin(t * 1.7))
  snowman_face.SetEyes(0.35 * math.sin(t * 2.3), 0.15 * math.sin(t * 1.3))
  snowman_face.SetMouth(0.45 * math.exp(-beat_phase * 4), false)
  snowman_face.SetHead(0, 0, 0.08 * math.sin(t * 0.9))
  snowman_face.UpdateAndApply(dt)
end

local function render()
  for unit, s in pairs(samplers) do GL.BindSampler(unit, s) end
  scene.Render(hdr_fb, true)
  for unit in pairs(samplers) do GL.BindSampler(unit, 0) end

  tonemap.ColorTexture = hdr_tex
  tonemap.OutputFrameBuffer = ldr_fb
  tonemap.Apply()
  fxaa.ColorTexture = ldr_tex
  fxaa.OutputFrameBuffer = screen
  fxaa.Apply()
end

-- ScreenCapture reads the front buffer, which Mesa's software GLX leaves black until drawn to, so
-- the frame just rendered is copied there first.
local function save_screenshot()
  local w, h = platform.resolution.x, platform.resolution.y
  FrameBuffer.Default.Bind()
  GL.ReadBuffer(BACK)
  GL.DrawBuffer(FRONT)
  GL.BlitFramebuffer(0, 0, w, h, 0, 0, w, h, COLOR_BUFFER_BIT, LINEAR)
  GL.DrawBuffer(BACK)
  print('[demo] Saved ' .. ScreenCapture.SaveToNextFile())
end

local function log_now()
  if clock + 1e-6 < next_log then return end
  repeat next_log = next_log + settings.log_every_s until next_log > clock + 1e-6
  local t = math.floor(clock * 10 + 0.5) / 10
  generator.execute(t)
  logger.set_input('input', generator.get_output('output'))
  logger.execute(t)
end

function stubble.run_frame()
  if screen == nil then
    -- Loading: platform.time_s is the progress (in percent) times 0.1.
    poll_scene()
    draw_loading_bar(platform.time_s / 10)
    return true
  end
  -- A reload of the scripts (in the authoring tool) disposes the scene and loads it anew.
  if takes ~= nil and stubble.get_loader('HoboResourceLoader').GetSceneOrDefaultFrom(SCENE) ~= scene then
    scene, scene_seen, takes = nil, false, nil
  end
  if takes == nil then
    if not poll_scene() then
      draw_loading_bar(1)
      return true
    end
    setup_animators()
    last_time = platform.time_s -- the demo's clock starts at 0 on its first animated frame
  end

  local dt = advance_clock()
  loop_music()
  animate(dt)
  render()
  log_now()

  f12.UpdateState()
  if f12.IsPressed then save_screenshot() end

  return clock < settings.length_s
end
